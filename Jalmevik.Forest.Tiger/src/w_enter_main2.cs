/*
 * Before the inherited load runs, picks image size, background start, two font sizes and a
 * CSS-style font size from the value SW, using four width bands.
 */
using System;


namespace Jalmevik.Forest.Tiger
{
    class w_enter_main2 : w_enter_main
    {
        public w_enter_main2()
        {

        }

        #region Override
        protected override void OnLoad(EventArgs e)
        {
            // Bands are half-open: SW of 1024 skips this branch and gets width 100 and "12px".
            // Only the image height is the same, 86, in every band.
            if (SW < 1024) {
                imag_width = 90;
                imag_height = 86;
                bg_start = 600;
                font_Msize = 10.5f;
                font_Lsize = 10f;
                ls_stylefont = "11px";
            }
            else if (SW < 1400)
            {
                imag_width = 100;
                imag_height = 86;
                bg_start = 660;
                font_Msize = 11.25f;
                font_Lsize = 10.5f;
                ls_stylefont = "12px";
            }
            else if (SW < 1920)
            {
                imag_width = 110;
                imag_height = 86;
                bg_start = 720;
                font_Msize = 12f;
                font_Lsize = 11.25f;
                ls_stylefont = "14px";
            }
            else
            {
                imag_width = 120;
                imag_height = 86;
                bg_start = 780;
                font_Msize = 12.5f;
                font_Lsize = 12f;
                ls_stylefont = "16px";
            }
            // The base load runs last, so it already has this band's values.
            base.OnLoad(e);
        }
        #endregion Override
    }
}
