// The enterprise home screen: the menu rows' windows as picture tiles under their applications; a tile opens its window.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using g;

namespace Jalmevik.Forest.Tiger
{
	/// <summary>
	/// Builds a home screen from Program.mList. Each APP row in the normal state becomes a bold
	/// heading, in app_code order. Under it sits a wrapping panel of button tiles, one for each
	/// WINDOW row with the same app_code and state. Apps with no such window are skipped, and
	/// clicking a tile passes its row to OpenChildWindow.
	/// </summary>
	class w_enter_main : wpfc_w_sheet
	{
		/// <summary>
		/// This is the primary screen's width, not the form's, and it caps each tile panel's width.
		/// </summary>
		public int SW = Screen.PrimaryScreen.Bounds.Width;
		public int imag_width = 120;
		public int imag_height = 88;
		public int bg_start = 0;
		public float font_Msize = 12f;
		public float font_Lsize = 11.25f;
		public string ls_stylefont = "14px";
		public FlowLayoutPanel pnl_menu = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, FlowDirection = FlowDirection.TopDown, WrapContents = false };

		public w_enter_main()
		{
			Controls.Add(pnl_menu);
		}

		/// <summary>Subclasses choose the sizes before this builds the screen.</summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			pnl_menu.Padding = new Padding(bg_start, 0, 0, 0);
			// The heading size comes from ls_stylefont with "px" removed, so "14px" gives a
			// 14-pixel font.
			pnl_menu.Controls.Add(new Label { Text = this.Text, AutoSize = true, Font = new Font(Font.FontFamily, float.Parse(ls_stylefont.Replace("px", string.Empty)), FontStyle.Bold, GraphicsUnit.Pixel) });
			foreach (xdic app_row in (Program.mList ?? new System.Collections.Generic.List<xdic>()).Where(row => row.GetString("type") == "APP" && row.GetString("state") == "正常").OrderBy(row => row.GetString("app_code")))
			{
				var menus = Program.mList.Where(row => row.GetString("app_code") == app_row.GetString("app_code") && row.GetString("type") == "WINDOW" && row.GetString("state") == "正常").ToList();
				if (menus.Count == 0) continue;
				pnl_menu.Controls.Add(new Label { Text = app_row.GetString("name"), AutoSize = true, Font = new Font(Font.FontFamily, font_Lsize, FontStyle.Bold) });
				// Height 0 leaves the height unbounded, so tiles wrap into rows. With SW 1920 and
				// bg_start 0 a row is at most 1880 pixels wide, and never narrower than one tile.
				FlowLayoutPanel pnl_app = new FlowLayoutPanel { AutoSize = true, MaximumSize = new Size(Math.Max(imag_width, SW - bg_start - 40), 0) };
				foreach (xdic menu in menus)
				{
					string ls_icon = "Res\\Items\\" + menu.GetString("name") + ".png";
					Button lb_tile = new Button { Text = menu.GetString("name"), Size = new Size(imag_width, imag_height), Font = new Font(Font.FontFamily, font_Msize), TextAlign = ContentAlignment.BottomCenter, ImageAlign = ContentAlignment.TopCenter, Tag = menu };
					// The path is relative to the working directory, and without the file the tile
					// shows only its text.
					if (File.Exists(ls_icon)) lb_tile.Image = Image.FromFile(ls_icon);
					// The foreach variable is fresh per iteration, so each tile opens its own row.
					lb_tile.Click += (s, a) => OpenChildWindow(menu.GetString("window"), "M", menu.GetString("name"), string.Empty, menu);
					pnl_app.Controls.Add(lb_tile);
				}
				pnl_menu.Controls.Add(pnl_app);
			}
		}
	}
}
