/*
 * Declares a bill window that adds no members and takes all its behaviour from w_basic_bill.
 */
namespace Jalmevik.Forest.Tiger
{
	public class w_bill_datum : w_basic_bill
	{
	}
}
