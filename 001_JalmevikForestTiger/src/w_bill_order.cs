namespace Jalmevik.Forest.Tiger
{
	public class w_bill_order : w_bill_acc_provider
	{
	}
}
