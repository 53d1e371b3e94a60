/*
 * Sets image size and font sizes by screen width SW, then runs the base form's load.
 */
using System;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    class w_enter_main1:w_enter_main
    {
        public w_enter_main1()
		{
			
		}
		protected override void OnLoad(EventArgs e)
		{
			// For example, SW 1366 gets the first branch, 1600 the second, and 1920 or more the
			// last.
			if(SW < 1400){
				imag_width = 120;
			    imag_height = 88;
			    font_Msize = 11.25f;
			    font_Lsize = 10.50f;
			    ls_stylefont ="12px"; //背景图文字
			}else if(SW<1920){
				imag_width = 120;
			    imag_height = 88;
				font_Msize = 12f;
				font_Lsize = 11.25f;
				ls_stylefont ="14px";
			}else{
				imag_width = 120;
				imag_height = 82;
				font_Msize = 12.50f;
				font_Lsize = 12f;
				ls_stylefont ="16px";
			}
			// Runs after the assignments, so the base load sees the chosen values.
			base.OnLoad(e);
		}
    }
}
