/*
 * Wraps a DevExpress PrintingSystem that holds one PrintableComponentLink, and prints whatever
 * IPrintable is attached to that link. The constructor picks the printer, then copies that
 * printer's default orientation, paper and margins into the PrintingSystem's page settings. The
 * copy runs on a worker thread that the constructor waits on for up to two seconds, and the link
 * is then added at index 0. CreateDocument, Print, PrintDlg and PageSetup all work through
 * Links[0], so they rely on the constructor having built the PrintingSystem. When the attached
 * component is a SpreadsheetControl, building the document first pushes the page settings onto its
 * active worksheet view.
 */
using System.Threading;
using System.Windows.Forms;

using DevExpress.Spreadsheet;
using DevExpress.XtraPrinting;
using DevExpress.XtraSpreadsheet;
using System.Drawing.Printing;

namespace Jalmevik.Forest.Tiger
{
    public class PrintingSettings
    {
        public string PrinterName { get; set; }
        public PaperSize PaperSize { get; set; }
        public bool Landscape { get; set; }
        public System.Drawing.Printing.PrinterSettings PrinterSettings { get; set; }
        public PrintingSystem PrintingSystem { get; private set; }

        public PrintingSettings(string ls_printer="")
        {

            try
            {
                this.PrinterSettings = new System.Drawing.Printing.PrinterSettings();
                // The requested printer is applied only when a name was given and
                // base_function.PrinterExists accepts it; otherwise the new PrinterSettings keeps
                // the system default printer, and any exception here is swallowed.
                if(ls_printer!=string.Empty && base_function.PrinterExists(ls_printer)) this.PrinterSettings.PrinterName = ls_printer;
            }
            catch
            {
                
            }
            this.PrintingSystem = null;
            // If construction fails, PrintingSystem stays null: the worker's copying then throws
            // and is swallowed, and no link is added.
            try
            {
                this.PrintingSystem = new PrintingSystem();
            }
            catch
            {
            }
            // The constructor blocks on this event until the worker finishes copying or 2000 ms
            // pass, whichever comes first; after a timeout it carries on with whatever page
            // settings were already copied.
            System.Threading.AutoResetEvent signal = new System.Threading.AutoResetEvent(false);
            System.Threading.Thread worker = new System.Threading.Thread(() =>
            {
                // A background thread does not keep the process alive, so a stalled printer query
                // cannot hold the application open on exit.
                System.Threading.Thread.CurrentThread.IsBackground = true;
                try
                {
                    PrintingSystem.PageSettings.PrinterName = PrinterSettings.PrinterName;
                    PrintingSystem.PageSettings.Landscape = PrinterSettings.DefaultPageSettings.Landscape;
                    PrintingSystem.PageSettings.PaperName = PrinterSettings.DefaultPageSettings.PaperSize.PaperName;
                    PrintingSystem.PageSettings.Margins.Left = PrinterSettings.DefaultPageSettings.Margins.Left;
                    PrintingSystem.PageSettings.Margins.Right = PrinterSettings.DefaultPageSettings.Margins.Right;
                    PrintingSystem.PageSettings.Margins.Top = PrinterSettings.DefaultPageSettings.Margins.Top;
                    PrintingSystem.PageSettings.Margins.Bottom = PrinterSettings.DefaultPageSettings.Margins.Bottom;
                }
                catch
                {

                }
                finally
                {
                    // signal is closed and set to null once the wait ends, so this check lets a
                    // worker that finishes after the timeout skip signalling.
                    if (signal != null)
                    {
                        try
                        {
                            signal.Set();
                        }
                        catch
                        {
                        }
                    }

                }

            }
                );
            worker.Start();
            signal.WaitOne(2000);
            signal.Close(); signal = null;

            PrintableComponentLink link = new PrintableComponentLink();

            if (PrintingSystem != null)
            {
                // Every other method reads Links[0] and casts it to PrintableComponentLink, so
                // this link has to stay the first one.
                PrintingSystem.Links.Add(link);
            }
        }

        /// <summary>
        /// Seeds a PrintDialog's PrinterSettings from this object's settings, then shows the
        /// PrintingSystem's own page setup; on OK it copies the dialog's printer name, paper size
        /// and orientation into the properties and rebuilds the document with margins applied.
        /// </summary>
        public void PageSetup()
        {
            PrintingSettings old = this;
            System.Windows.Forms.PrintDialog dlg = new System.Windows.Forms.PrintDialog();

            dlg.AllowSomePages = true;
            dlg.AllowCurrentPage = false;
            dlg.PrinterSettings = old.PrinterSettings;
            if (old.PrinterSettings.PrinterName != null)
            {
                dlg.PrinterSettings.PrinterName = old.PrinterSettings.PrinterName;
            }
            if (old.PrinterSettings.DefaultPageSettings.PaperSize != null)
            {
                dlg.PrinterSettings.DefaultPageSettings.PaperSize = old.PrinterSettings.DefaultPageSettings.PaperSize;
            }
            dlg.PrinterSettings.DefaultPageSettings.Landscape = old.PrinterSettings.DefaultPageSettings.Landscape;

            if (this.PrintingSystem.PageSetup())
            {
                old.PrinterName = dlg.PrinterSettings.PrinterName;
                old.PaperSize = dlg.PrinterSettings.DefaultPageSettings.PaperSize;
                old.Landscape = dlg.PrinterSettings.DefaultPageSettings.Landscape;
                create_document(true);
            }                
                      
        }
        public void CreateDocument()
        {
            this.CreateDocument(null);
        }
        /// <summary>
        /// A null source keeps the component already attached to the link, so the call rebuilds the
        /// document from that component.
        /// </summary>
        public void CreateDocument(IPrintable source)
        {           
            PrintableComponentLink Link = this.PrintingSystem.Links[0] as PrintableComponentLink;
            if (source != null)
            {
                Link.Component = source;
            }
            
            create_document();
        }

        /// <summary>
        /// Prints the document as last built; the overload taking a source rebuilds it first.
        /// </summary>
        public void Print()
        {
            this.PrintingSystem.Print();
        }
        public void Print(IPrintable source)
        {
            this.CreateDocument(source);
            this.Print();
        }
        public bool PrintDlg()
        {
            // True only when the user confirms the DevExpress print dialog with OK.
            return this.PrintingSystem.PrintDlg() == DialogResult.OK;
        }

        public bool PrintDlg(IPrintable source)
        {
            this.CreateDocument(source);
            return this.PrintDlg();
        }

        /// <summary>
        /// ab_set is true only when called from PageSetup; other builds keep the worksheet's own
        /// margins and only sync paper and orientation.
        /// </summary>
        private void create_document(bool ab_set=false)
        {
            PrintingSettings old = this;
            PrintableComponentLink Link = this.PrintingSystem.Links[0] as PrintableComponentLink;
            if (Link.Component is SpreadsheetControl)
            {
                SpreadsheetControl spreadsheetControl1 = Link.Component as SpreadsheetControl;
                Worksheet worksheet = spreadsheetControl1.ActiveWorksheet;
                worksheet.PrintOptions.CenterHorizontally = true;
                WorksheetView view = worksheet.ActiveView;
                DevExpress.Office.DocumentUnit oldUnit = spreadsheetControl1.Unit;
                // The margins below are set in the control's current unit, so the unit is switched
                // to inches for the copy and restored once the view is updated.
                spreadsheetControl1.Unit = DevExpress.Office.DocumentUnit.Inch;
                XtraPageSettings pages = this.PrintingSystem.PageSettings;
                view.PaperKind = pages.PaperKind;
                view.Orientation = pages.Landscape ? PageOrientation.Landscape : PageOrientation.Portrait;
                if (ab_set)
                {
                    // XtraPageSettings margins are in hundredths of an inch, so a LeftMargin of
                    // 100 becomes 1.0 inch here.
                    view.Margins.Left = pages.LeftMargin / 100.0f; //inch                           
                    view.Margins.Right = pages.RightMargin / 100.0f;
                    view.Margins.Top = pages.TopMargin / 100.0f;
                    view.Margins.Bottom = pages.BottomMargin / 100.0f;
                }

                spreadsheetControl1.Unit = oldUnit;
            }
            Link.CreateDocument();
        }

        /// <summary>
        /// MemberwiseClone is shallow: the copy shares the same PrinterSettings and PrintingSystem
        /// objects, so changing the clone's page settings changes this instance too.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
