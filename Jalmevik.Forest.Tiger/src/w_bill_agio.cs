namespace Jalmevik.Forest.Tiger
{
	class w_bill_agio : w_bill_adjust
	{
		/// <summary>The price promotion bills on it are kept in adjust_fath/adjust_chi and approved by up_agio_verify.</summary>
		public override void ue_initializtion()
		{
			is_verify_proc = "up_agio_verify";
			DSTable = FathTable = "adjust_fath";
			DetailTable = "adjust_chi";
			base.ue_initializtion();
		}
	}
}
