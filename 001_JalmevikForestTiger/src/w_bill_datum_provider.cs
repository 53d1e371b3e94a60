namespace Jalmevik.Forest.Tiger
{
	public class w_bill_datum_provider : w_bill_datum
	{
	}
}
