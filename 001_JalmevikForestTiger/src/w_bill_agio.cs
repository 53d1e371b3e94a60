namespace Jalmevik.Forest.Tiger
{
	class w_bill_agio : w_bill_adjust
	{
	}
}
