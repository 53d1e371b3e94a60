// The base of the bills kept like a spreadsheet (supplier orders).

namespace Jalmevik.Forest.Tiger
{
	public class w_basic_billexcel : w_basic_bill
	{
	}
}
