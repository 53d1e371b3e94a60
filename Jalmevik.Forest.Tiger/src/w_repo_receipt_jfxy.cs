// The points-redemption ledger in the cashier-log layout, without the detail/summary choice (w_sell_waste_day leaves it out for this class).
namespace Jalmevik.Forest.Tiger
{
	internal class w_repo_receipt_jfxy : w_sell_waste_day
	{
	}
}
