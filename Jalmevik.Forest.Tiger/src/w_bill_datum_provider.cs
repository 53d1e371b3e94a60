namespace Jalmevik.Forest.Tiger
{
	public class w_bill_datum_provider : w_bill_datum
	{
		/// <summary>Whether the lines' prices are held to the supplier's catalogue (bills that change no price turn it off).</summary>
		public bool CheckProviderPrice = true;
		/// <summary>Not 0 when a branch takes these bills from the center and makes none of its own.</summary>
		public int NotCenterBranchInherit = 0;
	}
}
