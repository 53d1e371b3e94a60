namespace Jalmevik.Forest.Tiger
{
	public class w_bill_accept : w_bill_acc_provider
	{
	}
}
