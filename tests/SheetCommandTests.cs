// The toolbar's 导出, 排序, 过滤, 预览 and 打印 on a sheet's main grid, on a report and on a bill, and the grid's right-click items reaching the window (printing needs a CUPS printer as the default); a report wider than the page prints every column with each value under its title, a bill's printed values stay inside their columns, and a print of more than one page has the titles atop each page.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using g;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    [Collection("Program")]
    public class SheetCommandTests : IClassFixture<MemberFixture>, IDisposable
    {
        const string Clean = "delete from billdata_chi where id like 'TSC%'; delete from billdata_fath where id like 'TSC%'; delete from salefq_chi where id like 'TSC%'; delete from salefq_fath where id like 'TSC%'; delete from comm_barcode where barcode='6900000096028';";
        /// <summary>
        /// A folder per test-class instance, named TSC plus six hex digits of a new Guid, so
        /// exports and rendered pages from different runs don't mix; Dispose deletes it with all
        /// its files.
        /// </summary>
        readonly string is_dir = Path.Combine(Path.GetTempPath(), "TSC" + Guid.NewGuid().ToString("N").Substring(0, 6));

        public SheetCommandTests()
        {
            Directory.CreateDirectory(is_dir);
            // Clean runs first so rows left by an interrupted run cannot collide with these
            // inserts. The data is two of today's sales bills, TSC01 with sum_sell 7 and TSC02
            // with 40, and two promotions, TSC11 and TSC12. The database's error message becomes
            // the assertion text.
            Assert.True(Program.zg.ExecuteSQLTransaction(Clean + @"
                insert into billdata_fath(id,corpid,bill_type,busdate,organ,operator,verifier) values('TSC01','100001','销售单',curdate(),'0001','admin','admin'),('TSC02','100001','销售单',curdate(),'0001','admin','admin');
                insert into billdata_chi(id,nd,code,amount,sum_cost,sum_sell) values('TSC01',1,'TMB01',2,5,7),('TSC02',1,'TMB01',1,3,40);
                insert into salefq_fath(id,corpid,bill_type,type,organ_code,depart,startdate,enddate) values('TSC11','100001','商品满省促销','满省','0001','TMBD',curdate(),curdate()),('TSC12','100001','商品满省促销','满省','0001','TMBD',curdate(),curdate());
                insert into salefq_chi(id,code,costprice,price) values('TSC11','TMB01',100,10),('TSC12','TMB01',200,30);"), Program.zg.ErrorMessage);
        }

        public void Dispose()
        {
            // Its result is not asserted, so a failed cleanup does not throw from Dispose.
            Program.zg.ExecuteSQLTransaction(Clean);
            Directory.Delete(is_dir, true);
        }

        /// <summary>The sales report of today's bills TSC01 and TSC02, opened from its menu row under its menu title.</summary>
        w_repo_sell Report()
        {
            w_repo_sell w = Open<w_repo_sell>("APP_020101");
            // The tests later read FormTitle plus .xls, so the name the export offers must be this
            // title's last part, which SaveAs moves into the test folder.
            w.FormTitle = Path.Combine(is_dir, "销售报表");
            // The assertion below expects this query to yield exactly the constructor's two sales
            // bills.
            Assert.True(w.ue_query(new xdic("busdate1", DateTime.Today, "busdate2", DateTime.Today, "id", "TSC"), null, true));
            Assert.Equal(2, w.dw_report.RowCount);
            return w;
        }

        /// <summary>Answers the file dialog of an export: the name the sheet offers, in the test's folder, saved.</summary>
        void SaveAs(Action action)
        {
            // The handler is offered every Form. The main windows are passed over, so only the
            // export's file dialog is answered.
            WithDialog<Form>(f =>
            {
                if (f is wpfc_w_master || f is w_system_main) return;
                // The file-name box is the first combo box whose text contains .xls, which also
                // matches an .xlsx name. Only its folder is replaced; its file name is kept.
                ComboBox lc_name = All(f).OfType<ComboBox>().First(c => c.Text.Contains(".xls"));
                lc_name.Text = Path.Combine(is_dir, Path.GetFileName(lc_name.Text));
                // Ampersands are removed so that a caption such as &Save still matches.
                All(f).OfType<Button>().First(b => b.Text.Replace("&", string.Empty) == "Save").PerformClick();
            }, action);
        }

        /// <summary>
        /// Flattens the control tree depth first: each child, then all of its descendants. The root
        /// itself is not included.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        /// <summary>The lines of CUPS's jobs, done or not.</summary>
        static int PrintJobs()
        {
            // -W all lists completed as well as pending jobs, so a job still counts after CUPS
            // finishes it. The tests compare the count before and after one print.
            Process p = Process.Start(new ProcessStartInfo("lpstat", "-W all -o") { RedirectStandardOutput = true, UseShellExecute = false });
            string ls_out = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            // Blank lines, such as the one after the final newline, are not counted.
            return ls_out.Split('\n').Count(l => l.Trim() != string.Empty);
        }

        /// <summary>The top half of a document's first page, drawn three times as large.</summary>
        class TopOfFirstPage : PrintController
        {
            /// <summary>
            /// Holds the bitmap of the first page started. Later pages draw into bitmaps of their
            /// own, which are not kept.
            /// </summary>
            public Bitmap Page;

            public override Graphics OnStartPage(PrintDocument document, PrintPageEventArgs e)
            {
                // The bitmap is three times the page width and half of three times its height.
                // With the 3x scale below, it holds the top half of the page, and anything lower
                // falls outside it.
                Bitmap lb_page = new Bitmap(e.PageBounds.Width * 3, e.PageBounds.Height * 3 / 2);
                Page = Page ?? lb_page;
                Graphics g = Graphics.FromImage(lb_page);
                g.Clear(Color.White);
                // At 3x, the pixel checks can tell apart positions a third of a page unit apart.
                g.ScaleTransform(3, 3);
                return g;
            }

            /// <summary>
            /// Disposes the Graphics made in OnStartPage; the bitmap stays readable through Page.
            /// </summary>
            public override void OnEndPage(PrintDocument document, PrintPageEventArgs e) => e.Graphics.Dispose();
        }

        /// <summary>The pages the preview dialog shows.</summary>
        static int PreviewPages(w_basic_print d)
        {
            // Single throws unless exactly one preview control is visible.
            PrintPreviewControl lc_pages = d.dw_preview.Controls.OfType<PrintPreviewControl>().Single(c => c.Visible);
            PreviewPrintController lc_preview = new PreviewPrintController();
            // With this controller, Print renders into memory rather than to a printer, and
            // GetPreviewPageInfo then has one entry per page.
            lc_pages.Document.PrintController = lc_preview;
            lc_pages.Document.Print();
            return lc_preview.GetPreviewPageInfo().Length;
        }

        [Fact]
        public void ReportIsExportedSortedFilteredPreviewedAndPrinted()
        {
            w_repo_sell w = Report();
            // SaveAs answers the file dialog the export opens, so the workbook lands in the test
            // folder.
            SaveAs(() => Assert.True(w.ue_savexls()));
            string ls_html = File.ReadAllText(w.FormTitle + ".xls");
            // The .xls is read as text and searched for HTML table cells.
            Assert.Contains("<td>TSC01</td>", ls_html);
            Assert.Contains("<td>TSC02</td>", ls_html);

            WithDialog<w_basic_sort>(d =>
            {
                // Each sort combo is tagged with its column. 降序 on sum_sell puts 40 before 7, so
                // TSC02 becomes row 1.
                d.columns.Controls.OfType<ComboBox>().First(c => ((DataWindowColumn)c.Tag).ColumnName == "sum_sell").SelectedItem = "降序";
                d.DialogResult = DialogResult.OK;
            }, () => Assert.True(w.ue_sort()));
            // Rows are numbered from 1.
            Assert.Equal("TSC02", w.dw_report.GetItemString(1, "id"));

            // The value box is taken as the control two places after the one tagged with column
            // id, in the panel's order. With TSC01 there, one of the two bills remains.
            WithDialog<w_basic_filter>(d => { d.conditions.Controls[d.conditions.Controls.IndexOf(d.conditions.Controls.Cast<Control>().First(c => (c.Tag as DataWindowColumn)?.ColumnName == "id")) + 2].Text = "TSC01"; d.DialogResult = DialogResult.OK; }, () => Assert.True(w.ue_filter()));
            Assert.Equal(1, w.dw_report.RowCount);
            Assert.Equal("TSC01", w.dw_report.GetItemString(1, "id"));

            int li_pages = 0;
            // The page count is read while the dialog is open; the dialog is then cancelled, so it
            // prints nothing.
            WithDialog<w_basic_print>(d => { li_pages = PreviewPages(d); d.DialogResult = DialogResult.Cancel; }, () => Assert.True(w.ue_printview()));
            Assert.Equal(1, li_pages);

            // Counts jobs before printing; exactly one more is expected afterwards.
            int li_jobs = PrintJobs();
            Assert.True(w.ue_print());
            Assert.Equal(li_jobs + 1, PrintJobs());
            w.Close();
        }

        [Fact]
        public void BillListIsExportedSortedFilteredAndItsCurrentBillPreviewedAndPrinted()
        {
            w_bill_dropsale w = Open<w_bill_dropsale>("APP_160219");
            // The query takes a where-clause fragment; like 'TSC1%' matches TSC11 and TSC12.
            Assert.True(w.ue_query(" and salefq_fath.id like 'TSC1%' ", null, true));
            Assert.Equal(2, w.dw_1.RowCount);
            w.FormTitle = Path.Combine(is_dir, "商品满省促销");
            SaveAs(() => Assert.True(w.ue_savexls()));
            Assert.Contains("<td>TSC12</td>", File.ReadAllText(w.FormTitle + ".xls"));

            WithDialog<w_basic_sort>(d =>
            {
                // Ascending on id puts TSC11 first.
                d.columns.Controls.OfType<ComboBox>().First(c => ((DataWindowColumn)c.Tag).ColumnName == "id").SelectedItem = "升序";
                d.DialogResult = DialogResult.OK;
            }, () => Assert.True(w.ue_sort()));
            Assert.Equal("TSC11", w.dw_1.GetItemString(1, "id"));

            int li_pages = 0;
            // The preview holds one row although the list has two: it shows only the current bill.
            WithDialog<w_basic_print>(d => { li_pages = PreviewPages(d); Assert.Equal(1, d.dw_preview.RowCount); d.DialogResult = DialogResult.Cancel; }, () => Assert.True(w.ue_printview()));
            Assert.Equal(1, li_pages);
            int li_jobs = PrintJobs();
            Assert.True(w.ue_print());
            Assert.Equal(li_jobs + 1, PrintJobs());

            WithDialog<w_basic_filter>(d => { d.conditions.Controls[d.conditions.Controls.IndexOf(d.conditions.Controls.Cast<Control>().First(c => (c.Tag as DataWindowColumn)?.ColumnName == "id")) + 2].Text = "TSC12"; d.DialogResult = DialogResult.OK; }, () => Assert.True(w.ue_filter()));
            Assert.Equal(1, w.dw_1.RowCount);
            Assert.Equal("TSC12", w.dw_1.GetItemString(1, "id"));
            w.Close();
        }

        [Fact]
        public void SaveAsWritesTheGridTheUserIsIn()
        {
            InFrame(frame =>
            {
                // Clean in Dispose removes this barcode row again.
                Assert.True(Program.zg.ExecuteSQLTransaction("insert into comm_barcode(code,barcode) values('TMB01','6900000096028')"), Program.zg.ErrorMessage);
                w_shop_datum_commodity w = Sheet<w_shop_datum_commodity>(frame, "超市商品资料", out ToolStripItemCollection bar);
                Assert.True(QueryInDialog(w, new xdic("code", "TMB01")));
                w.FormTitle = Path.Combine(is_dir, "超市商品资料");
                ClickInto(w.dw_tree, 1, "code"); // the list, then a click into the goods' barcode cell, whose edit opens: the barcodes, not the card or the list
                ClickCell(w.dw_2, 1, "barcode");
                // BeginEdit returns true only if the cell's editor opened. That open edit is what
                // makes dw_2 the grid the user is in.
                Assert.True(w.dw_2.Controls.OfType<DataGridView>().Single().BeginEdit(true));
                SaveAs(() => bar["m_saveas"].PerformClick());
                // The barcode inserted above must appear as a cell of the written file.
                Assert.Contains("<td>6900000096028</td>", File.ReadAllText(w.FormTitle + ".xls"));
            });
        }

        [Fact]
        public void GridRightClickExcelExportReachesTheWindowAndWritesAWorkbook()
        {
            w_repo_sell w = Report();
            // Uses the grid's own context-menu item rather than the toolbar. Clicking it must
            // reach the window's export.
            ToolStripItem lm_item = w.dw_report.RightMenuStrip().Items.Cast<ToolStripItem>().First(i => i.Text == "Excel导出");
            SaveAs(() => lm_item.PerformClick());
            var lsp_book = new DevExpress.XtraSpreadsheet.SpreadsheetControl();
            // This route writes .xlsx, not .xls, and the file is loaded as a real workbook.
            lsp_book.LoadDocument(w.FormTitle + ".xlsx");
            var ws = lsp_book.Document.Worksheets[0];
            // Checks rows 1 and 2 of the first sheet, after row 0. In each, the first of the first
            // 20 cells that starts with TSC must give TSC01 and then TSC02, in the query's order.
            Assert.Equal(new[] { "TSC01", "TSC02" }, Enumerable.Range(1, 2).Select(r => Enumerable.Range(0, 20).Select(c => Convert.ToString(ws[r, c].Value)).First(v => v.StartsWith("TSC"))));
            w.Close();
        }

        [Fact]
        public void WideReportPrintsEveryColumnWithEachValueUnderItsTitle()
        {
            const string clean = "delete from account where code='H4G1'; delete from commodity where code='H4G1';";
            // Inserts one commodity and one ledger row on a fixed date, so the query finds a
            // single row. The finally block removes both, even on failure.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into commodity(code,name,spec,unit) values('H4G1','台帐打印品','H4规格','H4个');
                insert into account(corpid,busdate,organ,depart,resume,billid,provider,code,amount,sum_price,sum_cost) values('100001','2002-06-15','0001','000101','销售','H4B1','H4S1','H4G1',3,60.5,42.25);"), Program.zg.ErrorMessage);
            try
            {
                w_acc_jxctz w = Open<w_acc_jxctz>("APP_021549");
                Assert.True(QueryInDialog(w, new xdic("startdate", "2002-06-15", "enddate", "2002-06-15", "organ", "0001", "code", "H4G1")));
                string[] titles = null, values = null; // the visible columns' titles and the values the grid shows
                Bitmap page = null; // the page of 预览, drawn as 打印 draws it
                WithDialog<w_basic_print>(d =>
                {
                    // Once a page has been taken, later calls of the handler do nothing.
                    if (page != null) return;
                    DataGridView grid = d.dw_preview.Controls.OfType<DataGridView>().Single();
                    DataGridViewColumn[] cols = grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).ToArray();
                    titles = cols.Select(c => c.HeaderText).ToArray();
                    // FormattedValue is the text the grid shows. Empty values leave no ink, so
                    // they are left out of the value positions below.
                    values = cols.Select(c => Convert.ToString(grid.Rows[0].Cells[c.Index].FormattedValue)).ToArray();
                    TopOfFirstPage lc_pages = new TopOfFirstPage();
                    PrintDocument doc = d.dw_preview.Controls.OfType<PrintPreviewControl>().Single(c => c.Visible).Document;
                    doc.PrintController = lc_pages;
                    // Printing through TopOfFirstPage renders the top half of page one at 3x,
                    // drawn as 打印 draws it.
                    doc.Print();
                    page = lc_pages.Page;
                    d.DialogResult = DialogResult.Cancel;
                }, () => Assert.True(w.ue_printview()));
                // The column 成本金额 must be among the visible titles.
                Assert.Contains("成本金额", titles);
                // the header's and the first row's lines of ink; in each, a text starts at the line's first ink and after each of its widest blanks, one blank fewer than its texts
                Func<int, int, bool> ink = (x, y) => page.GetPixel(x, y).GetBrightness() < 0.5;
                // Every y that has at least one dark pixel, in ascending order.
                int[] rows = Enumerable.Range(0, page.Height).Where(y => Enumerable.Range(0, page.Width).Any(x => ink(x, y))).ToArray();
                // Example: ink rows 5..9 and then 20..24 give breaks {5, 10}. The header band is
                // rows[0..4] and the first data band is rows[5..9].
                int[] li_breaks = Enumerable.Range(1, rows.Length - 1).Where(i => rows[i] > rows[i - 1] + 1).Concat(new[] { rows.Length }).ToArray(); // where a line of ink begins after a blank
                Func<int[], int, int[]> starts = (band, n) =>
                {
                    int[] xs = Enumerable.Range(0, page.Width).Where(x => band.Any(y => ink(x, y))).ToArray();
                    // Example: ink at x 10,11,12,40,41,90 with n = 3. The two widest gaps end at
                    // 40 and 90, so the starts are 10, 40, 90.
                    return new[] { xs[0] }.Concat(Enumerable.Range(1, xs.Length - 1).OrderByDescending(i => xs[i] - xs[i - 1]).Take(n - 1).Select(i => xs[i])).OrderBy(x => x).ToArray();
                };
                int[] li_titles = starts(rows.Take(li_breaks[0]).ToArray(), titles.Length);
                // The value band gets one start per non-empty value.
                int[] li_values = starts(rows.Skip(li_breaks[0]).Take(li_breaks[1] - li_breaks[0]).ToArray(), values.Count(v => v != string.Empty));
                string ls_at = string.Join(", ", titles.Zip(values, (t, v) => t + " " + v)) + ": titles at " + string.Join(" ", li_titles) + ", values at " + string.Join(" ", li_values);
                // Pairs each shown value with its own title's start, skipping columns whose value
                // is empty.
                int[] li_own = Enumerable.Range(0, titles.Length).Where(i => values[i] != string.Empty).Select(i => li_titles[i]).ToArray(); // the place of each shown value's own title
                // Each value must start within 3 pixels, one page unit at 3x, of its title's
                // start. ls_at is the failure message listing titles, values and both sets of
                // positions.
                Assert.True(li_own.Zip(li_values, (t, v) => Math.Abs(t - v) <= 3).All(b => b), ls_at);
                w.Close();
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }

        /// <summary>The sheet's 打印 on the default printer (cups-pdf): its pages as images, in order.</summary>
        string[] PrintedPages(w_basic_window w)
        {
            string ls_dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF"); // where the default printer (cups-pdf) puts the pages
            // Remembers the files already there, so the new PDF can be told apart from them.
            string[] ls_before = Directory.Exists(ls_dir) ? Directory.GetFiles(ls_dir) : new string[0];
            Assert.True(w.ue_print());
            string ls_pdf = null;
            // Polls up to 60 times, 500 ms apart (about 30 seconds), for the first file not in the
            // earlier listing.
            for (int i = 0; i < 60 && ls_pdf == null; i++, System.Threading.Thread.Sleep(500))
                ls_pdf = Directory.Exists(ls_dir) ? Directory.GetFiles(ls_dir).Except(ls_before).FirstOrDefault() : null;
            Assert.NotNull(ls_pdf);
            System.Threading.Thread.Sleep(1000); // written whole
            // Ghostscript renders each page to a 300 dpi grayscale PNG named page01, page02 and so
            // on. The two digits keep name order equal to page order up to 99 pages.
            Process.Start(new ProcessStartInfo("gs", "-q -dNOPAUSE -dBATCH -sDEVICE=pnggray -r300 -sOutputFile=" + Path.Combine(is_dir, "page%02d.png") + " " + ls_pdf) { UseShellExecute = false }).WaitForExit();
            return Directory.GetFiles(is_dir, "page*.png").OrderBy(f => f).ToArray();
        }

        [Fact]
        public void PrintedBillKeepsEachValueInsideItsColumn()
        {
            // Inserts a purchase bill with recdate and contractid filled in; its printed row is
            // measured below. Its TSC id lets Clean remove it.
            Assert.True(Program.zg.ExecuteSQLTransaction("insert into billdata_fath(id,corpid,bill_type,busdate,recdate,organ,operator,contractid) values('TSC2612160001','100001','商品采货单',curdate(),'2026-12-16 03:04:56','0001','admin','TSCHT00000001')"), Program.zg.ErrorMessage);
            w_bill_itembuy w = Open<w_bill_itembuy>("APP_150207");
            Assert.True(QueryInDialog(w, new xdic("id", "TSC2612160001")));
            string ls_png = PrintedPages(w)[0];
            string[] titles = w.dw_1.Controls.OfType<DataGridView>().Single().Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).Select(c => c.HeaderText).ToArray();
            using (Bitmap page = new Bitmap(ls_png))
            {
                // the titles' line and the values' line of ink; a column's left edge where its title's ink starts (a title starts after each of the title line's widest blanks)
                Func<int, int, bool> ink = (x, y) => page.GetPixel(x, y).GetBrightness() < 0.5;
                int li_top = Enumerable.Range(0, page.Height).First(y => Enumerable.Range(0, page.Width).Any(x => ink(x, y)));
                // The title line: consecutive ink rows from li_top, at most 60 of them.
                int[] li_title = Enumerable.Range(li_top, 60).TakeWhile(y => Enumerable.Range(0, page.Width).Any(x => ink(x, y))).ToArray();
                // The value line starts at the first ink row within 60 rows below the titles.
                int li_value = Enumerable.Range(li_title.Last() + 1, 60).First(y => Enumerable.Range(0, page.Width).Any(x => ink(x, y)));
                int[] li_values = Enumerable.Range(li_value, 60).TakeWhile(y => Enumerable.Range(0, page.Width).Any(x => ink(x, y))).ToArray();
                int[] xs = Enumerable.Range(0, page.Width).Where(x => li_title.Any(y => ink(x, y))).ToArray();
                // Finds the left edges of every column but the first: the x after each of the
                // title line's widest gaps, one fewer than there are titles.
                int[] li_edges = Enumerable.Range(1, xs.Length - 1).OrderByDescending(i => xs[i] - xs[i - 1]).Take(titles.Length - 1).Select(i => xs[i]).OrderBy(x => x).ToArray();
                // no value's ink in the column's last dots (the next title's glyph starts a dot after its edge)
                int[] li_over = li_edges.Where(e => Enumerable.Range(e - 6, 4).Any(x => li_values.Any(y => ink(x, y)))).ToArray();
                // The edge at index k begins titles[k + 1], because the first title has no edge.
                Assert.True(li_over.Length == 0, "values run over the columns at " + string.Join(" ", li_over.Select(e => titles[Array.IndexOf(li_edges, e) + 1])));
            }
            w.Close();
        }

        [Fact]
        public void LongReportPrintsTheTitlesAtopEachPage()
        {
            const string clean = "delete from sell_waste_day where receid='TSC79';";
            // Inserts 80 items stamped now(), receipts 0001 to 0080 with sum_sell 1 to 80. The
            // test expects them to fill two pages; the finally block removes them.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + "insert into sell_waste_day(selldate,posid,receid,receipt,type,depart,code,amount,sum_sell) values"
                + string.Join(",", Enumerable.Range(1, 80).Select(i => string.Format("(now(),'TSCP','TSC79','{0:D4}','单品销售','000101','TMB01',1,{0})", i))) + ";"), Program.zg.ErrorMessage);
            try
            {
                w_sell_waste_day w = Open<w_sell_waste_day>("APP_100201");
                // The end date is tomorrow, so rows stamped now() still fall in the range.
                Assert.True(QueryInDialog(w, new xdic("startdate", DateTime.Today, "enddate", DateTime.Today.AddDays(1), "receid", "TSC79")));
                Assert.Equal(80, w.dw_report.RowCount);
                string[] ls_pages = PrintedPages(w);
                Assert.Equal(2, ls_pages.Length);
                using (Bitmap first = new Bitmap(ls_pages[0]), second = new Bitmap(ls_pages[1]))
                {
                    // the first page's first line of ink (the titles) is on the second page as well, dot for dot
                    Func<Bitmap, int, int, bool> ink = (b, x, y) => b.GetPixel(x, y).GetBrightness() < 0.5;
                    int li_top = Enumerable.Range(0, first.Height).First(y => Enumerable.Range(0, first.Width).Any(x => ink(first, x, y)));
                    int[] li_titles = Enumerable.Range(li_top, 60).TakeWhile(y => Enumerable.Range(0, first.Width).Any(x => ink(first, x, y))).ToArray();
                    // Pixels of the second page are read at the first page's coordinates, so both
                    // renders must be at least as large.
                    Assert.True(li_titles.All(y => Enumerable.Range(0, first.Width).All(x => ink(first, x, y) == ink(second, x, y))), "the second page has no titles' line");
                }
                w.Close();
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }
    }
}
