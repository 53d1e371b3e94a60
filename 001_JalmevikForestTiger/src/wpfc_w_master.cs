using System;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// The base of the program's windows (sheets and dialogs): the connection, the signed-in
	/// store and operator, what a caller hands over (args, oFunc) and the right-menu commands.
	/// </summary>
	public class wpfc_w_master : Form
	{
		public IForestConnection zg = Program.zg;
		public string is_corpid = Program.zg?.CorpID;
		public g.xdic args = null;
		public Func<object, object, object> oFunc = null;
		public PrintingSettings PrintingSettings = Program.PrintingSettings;
		/// <summary>The library the window's DataWindow objects are read from.</summary>
		public string is_LibraryList = string.Empty;

		public sys_profile SYS
		{
			get { return Program.SYS; }
		}
		public g.xdic appconfig
		{
			get { return Program.appconfig; }
		}
		public g.xdic UserInfo
		{
			get { return Program.UserInfo; }
		}
		public string UserType
		{
			get { return Program.UserInfo?.GetString("UserType"); }
		}
		public string op_code
		{
			get { return Program.UserInfo?.GetString("code"); }
		}
		public string op_name
		{
			get { return Program.UserInfo?.GetString("name"); }
		}
		public string ClassName
		{
			get { return this.GetType().Name; }
		}

		public wpfc_w_master()
		{
			this.KeyPreview = true;
			is_LibraryList = GetLibraryList();
			// Each window keeps its options under its class name (its constructor may fill them).
			if (Program.appconfig != null && !(Program.appconfig[ClassName] is g.xdic)) Program.appconfig[ClassName] = new g.xdic();
		}

		public virtual string GetLibraryList()
		{
			return "app_keeper.dll";
		}

		public IForestConnection InitFromIForestConnection(IForestConnection zgSource)
		{
			return Program.InitFromIForestConnection(zgSource);
		}

		/// <summary>A right-menu or button command by its text; the windows handle their own.</summary>
		public virtual void RightMenuClicked(object sender, EventArgs e)
		{
		}
	}
}
