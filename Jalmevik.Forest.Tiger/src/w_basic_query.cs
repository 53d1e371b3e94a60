// The base of the query sheets of the supermarket side: a report sheet that runs the query window's conditions.
namespace Jalmevik.Forest.Tiger
{
	public class w_basic_query : w_basic_zgreport
	{
	}
}
