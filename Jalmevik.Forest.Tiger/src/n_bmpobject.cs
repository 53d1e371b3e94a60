// Barcode pictures: draws a text's barcode (ZXing) into a bitmap file, with or without the text under the bars; reduces pictures.
using System;
using System.Drawing.Imaging;
using ZXing;
using ZXing.Common;

namespace Jalmevik.Forest.Tiger
{
    public class n_bmpobject
    {
        public bool IncludeLabel = true;

        public void MakeBarcodeBmpFile(string as_file, string as_text, string as_type, int ai_width, int ai_height)
        {
            BarcodeWriter lo_writer = new BarcodeWriter();
            lo_writer.Format = (BarcodeFormat)Enum.Parse(typeof(BarcodeFormat), as_type.Replace("CODE", "CODE_"));
            lo_writer.Options = new EncodingOptions { Width = ai_width > 0 ? ai_width : 360, Height = ai_height > 0 ? ai_height : 120, PureBarcode = !IncludeLabel };
            using (System.Drawing.Bitmap lb_bmp = lo_writer.Write(as_text))
                lb_bmp.Save(as_file, ImageFormat.Bmp);
        }

        /// <summary>The picture of as_file scaled to ai_width (ai_height 0: in proportion), saved to as_save as JPEG.</summary>
        public static System.Drawing.Image GetReducedImage(string as_file, string as_save, int ai_width, int ai_height)
        {
            using (System.Drawing.Image lo_image = System.Drawing.Image.FromFile(as_file))
            {
                if (ai_height <= 0) ai_height = Math.Max(1, lo_image.Height * ai_width / lo_image.Width);
                System.Drawing.Bitmap lb_bmp = new System.Drawing.Bitmap(lo_image, ai_width, ai_height);
                lb_bmp.Save(as_save, ImageFormat.Jpeg);
                return lb_bmp;
            }
        }
    }
}
