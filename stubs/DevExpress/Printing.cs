// Stands in for DevExpress printing (PrintingSystem, links, page settings, DocumentViewer): plain dialogs and controls, with no renderer behind them.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace DevExpress.XtraPrinting
{
    /// <summary>What a link can print (the spreadsheet control).</summary>
    public interface IPrintable { }

    public enum BrickAlignment { Center }

    public class XtraPageSettings
    {
        public string PrinterName { get; set; }
        public string PaperName { get; set; }
        public bool Landscape { get; set; }
        public PaperKind PaperKind { get; set; } = PaperKind.A4;
        /// <summary>In hundredths of an inch.</summary>
        public Margins Margins { get; set; } = new Margins(100, 100, 100, 100);
        public int LeftMargin => Margins.Left;
        public int RightMargin => Margins.Right;
        public int TopMargin => Margins.Top;
        public int BottomMargin => Margins.Bottom;
    }

    public class LinkBase
    {
        // No renderer stands behind the links, so there is no document to build.
        public void CreateDocument() { }
    }

    public class PrintableComponentLink : LinkBase
    {
        public IPrintable Component { get; set; }
    }

    public class PageHeaderArea
    {
        public List<string> Content { get; } = new List<string>();
        public Font Font { get; set; }
        public BrickAlignment LineAlignment { get; set; }
    }

    public class PageHeaderFooter
    {
        public PageHeaderArea Header { get; } = new PageHeaderArea();
        public PageHeaderArea Footer { get; } = new PageHeaderArea();
    }

    public class PrintingSystem
    {
        public XtraPageSettings PageSettings { get; } = new XtraPageSettings();
        public List<LinkBase> Links { get; } = new List<LinkBase>();

        /// <summary>The page setup dialog; its answers go into PageSettings.</summary>
        public bool PageSetup()
        {
            PageSettings ps = new PageSettings { Landscape = PageSettings.Landscape, Margins = PageSettings.Margins };
            if (!string.IsNullOrEmpty(PageSettings.PrinterName)) ps.PrinterSettings.PrinterName = PageSettings.PrinterName;
            using (PageSetupDialog dlg = new PageSetupDialog { PageSettings = ps })
            {
                if (dlg.ShowDialog() != DialogResult.OK) return false;
            }
            PageSettings.Landscape = ps.Landscape;
            PageSettings.Margins = ps.Margins;
            PageSettings.PaperKind = ps.PaperSize.Kind;
            PageSettings.PaperName = ps.PaperSize.PaperName;
            return true;
        }

        // Nothing is rendered, so nothing goes to the printer.
        public void Print() { }

        /// <summary>The print dialog; the printer chosen goes into PageSettings.</summary>
        public DialogResult PrintDlg()
        {
            using (PrintDialog dlg = new PrintDialog { PrinterSettings = new PrinterSettings(), UseEXDialog = true })
            {
                if (!string.IsNullOrEmpty(PageSettings.PrinterName)) dlg.PrinterSettings.PrinterName = PageSettings.PrinterName;
                DialogResult ret = dlg.ShowDialog();
                if (ret == DialogResult.OK) PageSettings.PrinterName = dlg.PrinterSettings.PrinterName;
                return ret;
            }
        }

        public Form PreviewRibbonFormEx
        {
            get
            {
                Form f = new Form { Text = "打印预览", WindowState = FormWindowState.Maximized };
                f.Controls.Add(new Preview.DocumentViewer { Dock = DockStyle.Fill, PrintingSystem = this });
                return f;
            }
        }
    }

    /// <summary>A link made of other links, with its own page layout, header and footer.</summary>
    public class CompositeLink : LinkBase
    {
        public CompositeLink(PrintingSystem ps) { }
        public List<LinkBase> Links { get; } = new List<LinkBase>();
        public bool Landscape { get; set; }
        public PaperKind PaperKind { get; set; }
        public Margins Margins { get; set; }
        public PageHeaderFooter PageHeaderFooter { get; } = new PageHeaderFooter();
    }
}

namespace DevExpress.XtraPrinting.Preview
{
    /// <summary>The print preview: a plain control bound to its printing system.</summary>
    public class DocumentViewer : Control
    {
        public PrintingSystem PrintingSystem { get; set; }
        public bool IsMetric { get; set; }
    }
}
