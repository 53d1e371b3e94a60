// The base of the stock-account reports (receiving, item movements): a report sheet whose rows are movements of the account tables.
namespace Jalmevik.Forest.Tiger
{
	public class w_repo_account : w_basic_zgreport
	{
	}
}
