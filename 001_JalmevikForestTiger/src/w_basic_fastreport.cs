// The base of the reports printed through a FastReport template (tFile): a report sheet.
namespace Jalmevik.Forest.Tiger
{
	public class w_basic_fastreport : w_basic_zgreport
	{
		public string tFile = string.Empty;
	}
}
