// A print style of a window (PowerBuilder structure): its id, DataWindow or template code, name, kind and syntax.
namespace Jalmevik.Forest.Tiger
{
	public class str_bill_print
	{
		public string id = string.Empty;
		public string code = string.Empty;
		public string name = string.Empty;
		public string bill_type = string.Empty;
		public string cxfs = string.Empty;
		public string syntax = string.Empty;
		public string tmpFile = string.Empty;
	}
}
