/*
 * Declares w_basic_zgbill, which inherits w_basic_bill and adds no members of its own.
 */
namespace Jalmevik.Forest.Tiger
{
	public class w_basic_zgbill : w_basic_bill
	{
	}
}
