/*
 * Shows a PDF in a PdfiumViewer control that fills the sheet, with the viewer's own toolbar
 * hidden. On load it opens a fixed local path. LoadPdfFromUrl downloads http/https addresses into
 * memory and loads anything else as a file path, then swaps the new document into the viewer.
 * Failures are reported in message boxes instead of being thrown.
 */
using System;
using System.Windows.Forms;
using g;
using Jalmevik.Forest.Tiger;
using System.Net;
using System.IO;
using PdfiumViewer;

namespace Jalmevik.Forest.Tiger
{
	class w_basic_PdfViewer : wpfc_w_sheet
	{

		public Panel Toppanel = null;
		public Panel Botpanel = null;

		#region jquery call procedure

		public g.xdic jquery
		{
			set
			{
				__jquery = value;
			}
			get
			{
				return __jquery;
			}
		}
		xdic __jquery = null;

		#endregion

		private PdfDocument _pdfDoc;
		private PdfViewer _pdfViewer;

		public w_basic_PdfViewer()
		{
			is_LibraryList = GetLibraryList();

			_pdfViewer = new PdfViewer
			{
				Dock = DockStyle.Fill,
				ZoomMode = PdfViewerZoomMode.FitWidth
			};

			// 禁用内置工具栏（可选，使用自己的工具栏）
			_pdfViewer.ShowToolbar = false;

			this.Controls.Add(_pdfViewer);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			LoadPdfFromUrl("d:\\a.pdf");
		}

		public virtual void LoadPdfFromUrl(string url)
		{
			try
			{
				if (url.StartsWith("http://") || url.StartsWith("https://"))
				{
					using (WebClient client = new WebClient())
					{
						// 提示下载状态
						Text = Text + " - 正在加载...";
						// This blocks the UI thread until the whole file has downloaded.
						byte[] pdfData = client.DownloadData(url);
						// The stream is kept open because the document reads from it while
						// pages are rendered.
						MemoryStream pdfStream = new MemoryStream(pdfData);
						{
							// The previous document is disposed only after the new one has loaded
							// and been handed to the viewer, so its native handle is released.
							PdfDocument newDoc = PdfDocument.Load(pdfStream);
							_pdfViewer.Document = newDoc;
							_pdfDoc?.Dispose();
							_pdfDoc = newDoc;
							Text = $"PDF查看器 - {url}（共 {_pdfDoc.PageCount} 页）";
						}
					}
				}
				else
				{

					// Unlike the download branch, this branch leaves the window title unchanged.
					PdfDocument newDoc = PdfDocument.Load(url);
					_pdfViewer.Document = newDoc;
					_pdfDoc?.Dispose();
					_pdfDoc = newDoc;

				}
			}
			catch (WebException ex)
			{
				// Load runs before any field is assigned, so on failure the previous document
				// stays shown and owned.
				MessageBox.Show($"网络错误：{ex.Message}\n可能原因：URL无效、网络断开或服务器无响应",
					"加载失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch (Exception ex)
			{
				MessageBox.Show($"加载失败：{ex.Message}", "错误",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_pdfViewer?.Dispose();
				_pdfDoc?.Dispose();
			}
			base.Dispose(disposing);
		}

	}

}
