/*
 * An empty subclass that behaves exactly as its base, w_basic_zgbill.
 */
namespace Jalmevik.Forest.Tiger
{
	public class w_bill_acc_provider : w_basic_zgbill
	{
	}
}
