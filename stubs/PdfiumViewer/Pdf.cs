// Stands in for PdfiumViewer: a PDF is read for its page count; the viewer is a plain control that renders nothing.
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace PdfiumViewer
{
    public enum PdfViewerZoomMode { FitWidth }

    public class PdfDocument : IDisposable
    {
        PdfDocument(int pages) { PageCount = pages; }

        public int PageCount { get; }

        public static PdfDocument Load(string path)
        {
            using (FileStream fs = File.OpenRead(path)) return Load(fs);
        }

        /// <summary>Counts the page objects (/Type /Page) of the file.</summary>
        public static PdfDocument Load(Stream stream)
        {
            MemoryStream ms = new MemoryStream();
            stream.CopyTo(ms);
            string text = Encoding.GetEncoding(28591).GetString(ms.ToArray());
            if (!text.StartsWith("%PDF-")) throw new IOException("不是PDF文件");
            return new PdfDocument(Regex.Matches(text, @"/Type\s*/Page(?![A-Za-z])").Count);
        }

        public void Dispose() { }
    }

    public class PdfViewer : Control
    {
        public PdfDocument Document { get; set; }
        public PdfViewerZoomMode ZoomMode { get; set; }
        public bool ShowToolbar { get; set; }
    }
}
