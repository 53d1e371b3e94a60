// The base of the list windows: a report sheet whose grid can be edited and saved.
namespace Jalmevik.Forest.Tiger
{
	public class w_basic_list : w_basic_zgreport
	{
		/// <summary>The drop-down lists of the list are filled once, as a PowerBuilder child retrieves with its parent.</summary>
		public override void SetDataObject(System.Windows.Forms.Control c)
		{
			base.SetDataObject(c);
			if (c == this) DataWindowChildLoadInfo(null, dw_report, string.Empty, "local", "NO", "no");
		}
	}
}
