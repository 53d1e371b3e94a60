// The base of the list windows: a report sheet whose grid can be edited and saved.
namespace Jalmevik.Forest.Tiger
{
	public class w_basic_list : w_basic_zgreport
	{
	}
}
