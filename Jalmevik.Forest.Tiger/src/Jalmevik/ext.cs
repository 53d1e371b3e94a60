// Extensions of text used by the windows (checks, right part, error box) and the QR-code picture of a text (QRCoder).
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using QRCoder;

namespace Jalmevik
{
    /// <summary>
    /// String extensions that hand over to base_function, the message box and g.xapi, plus a
    /// QR-code writer.
    /// </summary>
    public static class ext
    {
        public static bool IsNumber(this string text)
        {
            return base_function.IsNumber(text);
        }

        public static bool IsDateTime(this string text)
        {
            return base_function.IsDateTime(text);
        }

        public static void ShowError(this string text)
        {
            System.MsgBox.ShowError(text);
        }

        public static string right(this string text, int length)
        {
            return g.xapi.right(text, length);
        }

        /// <summary>
        /// Writes text as a square QR code of ai_size pixels to fileName, as a BMP whatever the
        /// file's extension.
        /// </summary>
        public static void to_QrCode(string text, string fileName, int ai_size)
        {
            // Error correction level M; the PNG is drawn at 10 pixels per module before scaling.
            using (QRCodeGenerator lo_gen = new QRCodeGenerator())
            using (QRCodeData lo_data = lo_gen.CreateQrCode(text, QRCodeGenerator.ECCLevel.M))
            using (MemoryStream lm_png = new MemoryStream(new PngByteQRCode(lo_data).GetGraphic(10)))
            using (Image li_code = Image.FromStream(lm_png))
            using (Bitmap lb_out = new Bitmap(ai_size, ai_size))
            {
                using (Graphics lg = Graphics.FromImage(lb_out))
                {
                    // Nearest-neighbour scaling keeps module edges hard instead of blending them
                    // into grey, so the code stays readable at any size.
                    lg.InterpolationMode = InterpolationMode.NearestNeighbor;
                    lg.DrawImage(li_code, 0, 0, ai_size, ai_size);
                }
                lb_out.Save(fileName, ImageFormat.Bmp);
            }
        }
    }
}
