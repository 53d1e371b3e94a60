using System.Drawing;

namespace Jalmevik.Forest.Tiger.Properties
{
	/// <summary>The program's images; they are not in the repository, so each is a blank placeholder.</summary>
	internal static class Resources
	{
		internal static Bitmap login_bg
		{
			get { return new Bitmap(1, 1); }
		}
		internal static Bitmap login_login
		{
			get { return new Bitmap(1, 1); }
		}
		internal static Bitmap login_exit
		{
			get { return new Bitmap(1, 1); }
		}
		internal static Icon app
		{
			get { return Icon.FromHandle(new Bitmap(16, 16).GetHicon()); }
		}
	}
}
