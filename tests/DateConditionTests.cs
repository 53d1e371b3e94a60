// The conditions typed into query windows: an end with a time ends at that time, a plain end date takes in its day;
// 进销存台帐 takes the dates, store and department; 客单日同比, 客单时段图 and 营业监控 show an empty chart for a query that finds nothing;
// 客单日同比, 客单时段图, 日时段对比图, 周销售图, 月销售图, 毛利环比 and 星期销售图 opened from the menu draw their charts across the sheet the frame gives them;
// 营业监控, 时段同比, 毛利环比, 星期销售图, 客单时段图 and 客单时段占比 draw their charts again at their new size when the sheet is made smaller, 星期销售图
// stacks each week's days and writes its total over the stack, and 类别销售占比 names each slice of its pie; 营业监控 writes each till under its column;
// 日时段对比图's smoothed curve stays above its axis, and runs whole between equal top points and along the axis only where its figures are 0.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using g;
using Jalmevik.Forest.Tiger;
using Xunit;
using static Tests.ProgramSetup;

namespace Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, and IClassFixture gives this class
    /// a single RecordFixture shared by its tests.
    /// </summary>
    [Collection("Program")]
    public class DateConditionTests : IClassFixture<RecordFixture>
    {
        /// <summary>
        /// Exports the rows, passing as_filter to the export, and gives one column's strings in row
        /// order; callers filter on their own posid or code so other rows in the tables do not
        /// count.
        /// </summary>
        static string[] Column(n_dwobject dw, string as_column, string as_filter) => dw.ExportJson(1, dw.RowCount, as_filter, "").Select(r => r.GetString(as_column)).ToArray();

        // Whether the chart's picture holds the text as its font writes it (each inked pixel dark, on any background); Top: the top of its highest place, -1 if none.
        static bool Shows(Chart chart, string as_text) => Places(chart, as_text).Any();
        /// <summary>
        /// The smallest Y is the highest place on the picture; DefaultIfEmpty makes a miss give -1.
        /// </summary>
        static int Top(Chart chart, string as_text) => Places(chart, as_text).Select(r => r.Y).DefaultIfEmpty(-1).Min();
        /// <summary>
        /// Finds the text by matching pixels. The chart is drawn to a bitmap, and the text is drawn
        /// black on white in the chart's font into a 300×30 bitmap. Both are reduced to dark masks.
        /// An offset matches when every inked pixel of the text is dark in the picture. The text's
        /// white pixels are not compared, so any background passes. as_text must draw some ink, or
        /// ink.Max throws.
        /// </summary>
        static Rectangle[] Places(Chart chart, string as_text)
        {
            using (Bitmap picture = new Bitmap(chart.Width, chart.Height), text = new Bitmap(300, 30))
            {
                chart.DrawToBitmap(picture, chart.ClientRectangle);
                using (Graphics gr = Graphics.FromImage(text)) { gr.Clear(Color.White); gr.DrawString(as_text, chart.Font, Brushes.Black, 0, 0); }
                // A pixel is dark when its brightest channel is under 128: (120,120,200) is not
                // dark, because of its 200.
                Func<Bitmap, bool[,]> dark = b => { bool[,] d = new bool[b.Width, b.Height]; for (int x = 0; x < b.Width; x++) for (int y = 0; y < b.Height; y++) { Color c = b.GetPixel(x, y); d[x, y] = Math.Max(c.R, Math.Max(c.G, c.B)) < 128; } return d; };
                bool[,] pd = dark(picture), td = dark(text);
                Point[] ink = (from x in Enumerable.Range(0, text.Width) from y in Enumerable.Range(0, text.Height) where td[x, y] select new Point(x, y)).ToArray();
                // The ink box is measured from the bitmap's corner, so a blank left margin from
                // DrawString is included. It is then cut off the rectangle: with ink in x 2 to 20,
                // li_width is 21, and a match at o gives Left o.X+2 and Width 19.
                int li_width = ink.Max(p => p.X) + 1, li_height = ink.Max(p => p.Y) + 1;
                // Offsets stop short of the picture's size minus the ink box, so the text is never
                // tested hanging past an edge.
                return (from x in Enumerable.Range(0, picture.Width - li_width) from y in Enumerable.Range(0, picture.Height - li_height) select new Point(x, y)).Where(o => ink.All(p => pd[o.X + p.X, o.Y + p.Y])).Select(o => new Rectangle(o.X + ink.Min(p => p.X), o.Y, li_width - ink.Min(p => p.X), li_height)).ToArray();
            }
        }

        [Fact]
        public void PaymentDetailsEndAtTheirOwnDefaultAndAtATypedTimeAndAPlainEndDateTakesInItsDay()
        {
            // Run both before the inserts and in finally, so rows left by an earlier run cannot
            // add receipts.
            const string clean = "delete from sell_waste_all where posid='H3P1';";
            string ls_yesterday = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), ls_today = DateTime.Today.ToString("yyyy-MM-dd");
            // Receipts at yesterday 10:00, today 00:30 and today 15:00 let each end condition
            // below take in a different count.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + $"insert into sell_waste_all(selldate,posid,receid,receipt,type,payment,depart,sum_sell) values('{ls_yesterday} 10:00','H3P1','H3','H3R1','付款','现金','000101',10),('{ls_today} 00:30','H3P1','H3','H3R2','付款','现金','000101',20),('{ls_today} 15:00','H3P1','H3','H3R3','付款','现金','000101',30);"), Program.zg.ErrorMessage);
            try
            {
                w_sell_waste_payment w = Open<w_sell_waste_payment>("APP_100208");
                Assert.True(QueryInDialog(w, new xdic())); // its own dates: yesterday 00:00:00 to 23:59:59
                Assert.Equal(new[] { "H3R1" }, Column(w.dw_report, "receipt", "posid='H3P1'"));
                // An end of today 12:00 takes in 00:30 but not 15:00.
                Assert.True(QueryInDialog(w, new xdic("enddate", ls_today + " 12:00:00")));
                Assert.Equal(new[] { "H3R1", "H3R2" }, Column(w.dw_report, "receipt", "posid='H3P1'"));
                // A DateTime with no time counts as a plain end date and takes in the whole day,
                // 15:00 included.
                Assert.True(QueryInDialog(w, new xdic("enddate", DateTime.Today)));
                Assert.Equal(new[] { "H3R1", "H3R2", "H3R3" }, Column(w.dw_report, "receipt", "posid='H3P1'"));
                w.Close();
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }

        [Fact]
        public void BusinessMonitorEndsAtTheTypedTimeWithEachTillUnderItsColumn()
        {
            const string clean = "delete from sell_waste_all where posid='H3P2'; delete from commodity where code='H3G1';";
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into commodity(code,name) values('H3G1','监控测试品');
                insert into sell_waste_all(selldate,posid,receid,receipt,type,depart,code,amount,sum_sell) values('2002-06-04 09:00','H3P2','H3','1','单品销售','000101','H3G1',1,5),('2002-06-04 15:00','H3P2','H3','2','单品销售','000101','H3G1',1,7);"), Program.zg.ErrorMessage);
            try
            {
                w_graph_waste_yyjk w = Open<w_graph_waste_yyjk>("APP_190315");
                // Ending at 12:00 leaves only the 09:00 sale, so the till's column is 5, not
                // 5+7=12.
                Assert.True(QueryInDialog(w, new xdic("startdate", new DateTime(2002, 6, 4), "enddate", "2002-06-04 12:00:00", "organ", "0001", "item", "收银机")));
                Chart chart = w.Controls.OfType<Chart>().Single();
                DataPoint p = chart.Series[0].Points.Single(x => x.AxisLabel == "H3P2");
                Assert.Equal(5.0, p.YValues[0]);
                using (Bitmap picture = new Bitmap(chart.Width, chart.Height)) // the till's label stands under its column
                {
                    chart.DrawToBitmap(picture, chart.ClientRectangle);
                    Rectangle r = Places(chart, "H3P2").Single();
                    int cx = r.Left + r.Width / 2, y = r.Top - 10, li_left = 0, li_right = 0; // the column's foot just over its label
                    // A pixel on row y counts when it is exactly SteelBlue; the loops walk out
                    // from the label's middle until the colour ends.
                    Func<int, bool> column = x => picture.GetPixel(x, y).ToArgb() == Color.SteelBlue.ToArgb();
                    while (column(cx - li_left - 1)) li_left++;
                    while (column(cx + li_right + 1)) li_right++;
                    // The column must stand centred over its label to within 3 pixels: 10 left and
                    // 12 right passes, 10 and 14 fails.
                    Assert.True(column(cx) && Math.Abs(li_left - li_right) <= 3, "H3P2 at " + r + ": column " + li_left + " left and " + li_right + " right of its middle");
                }
                w.Close();
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }

        [Theory]
        [InlineData("APP_190306")]
        [InlineData("APP_190304")]
        [InlineData("APP_190305")]
        [InlineData("APP_190315")]
        [InlineData("APP_190301")]
        [InlineData("APP_190303")]
        [InlineData("APP_190308")]
        [InlineData("APP_190312")]
        [InlineData("APP_190314")]
        public void TicketAndMonitorChartsEmptyWhenAQueryFindsNothing(string as_module)
        {
            // One sale for store 0001 lets every chart show points before the empty query.
            const string clean = "delete from sell_waste_all where posid='K8P1'; delete from commodity where code='K8G1';";
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into commodity(code,name) values('K8G1','空图测试品');
                insert into sell_waste_all(selldate,posid,receid,receipt,type,depart,code,amount,sum_sell) values('2002-06-04 09:00','K8P1','K8','1','单品销售','000101','K8G1',1,5);"), Program.zg.ErrorMessage);
            try
            {
                // Each module code opens a different chart window, each handled through
                // w_basic_window and found by the control name chart1.
                w_basic_window w = Open<w_basic_window>(as_module);
                Chart chart = (Chart)w.Controls.Find("chart1", true).Single();
                xdic conditions = new xdic("startdate", new DateTime(2002, 6, 4), "enddate", new DateTime(2002, 6, 4), "organ", "0001");
                Assert.True(QueryInDialog(w, conditions));
                Assert.NotEmpty(chart.Series[0].Points);
                conditions["organ"] = "9999";
                // Store 9999 finds nothing, and the same chart must keep no points from the query
                // before.
                Assert.True(QueryInDialog(w, conditions));
                Assert.Empty(chart.Series[0].Points);
                w.Close();
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }

        [Fact]
        public void TicketChartsOpenedFromTheMenuSpanTheSheetTheFrameGivesThem()
        {
            InFrame(frame =>
            {
                // Sheet opens each window by its menu caption inside the frame InFrame gives.
                foreach (Form w in new Form[] { Sheet<w_graph_sellkd_rtb>(frame, "客单日同比", out _), Sheet<w_graph_line_kdsd>(frame, "客单时段图", out _), Sheet<w_graph_line_day>(frame, "日时段对比图", out _),
                    Sheet<w_graph_line_week>(frame, "周销售图", out _), Sheet<w_graph_line_month>(frame, "月销售图", out _), Sheet<w_graph_sellml_hb>(frame, "毛利环比", out _), Sheet<w_graph_sell_ztb>(frame, "星期销售图", out _) })
                {
                    // Each chart's screen rectangle is turned into the sheet's client coordinates,
                    // so it can be compared with ClientRectangle.
                    Rectangle[] charts = w.Controls.Find("chart1", true).Concat(w.Controls.Find("chart2", true)).Select(c => w.RectangleToClient(c.RectangleToScreen(c.ClientRectangle))).ToArray();
                    string ls_where = w.Text + ": " + string.Join(", ", charts) + " in " + w.ClientRectangle;
                    Assert.True(charts.All(r => w.ClientRectangle.Contains(r) && r.Width >= w.ClientSize.Width * 9 / 10), ls_where); // across the sheet, not a 300×300 form's 260
                    // The lowest chart must reach nine tenths of the height: on a 600-pixel sheet,
                    // a bottom at 540 or lower.
                    Assert.True(charts.Max(r => r.Bottom) >= w.ClientSize.Height * 9 / 10, ls_where);
                }
            });
        }

        [Fact]
        public void WeekChartWritesEachWeeksTotalAndSharePieNamesEachSlice()
        {
            const string clean = "delete from account where billid like 'H5B%'; delete from comm_sort where code in ('Q51','Q52');";
            // Store 0002 rows count back from this week's Monday: minus 7 and 6 days give last
            // week's Monday 100 and Tuesday 65, 165 in all. Minus 12 and 11 give the Wednesday 20
            // and Thursday 13 of the week before, 33 in all. Store 0001 rows feed the pie with 120
            // and 45.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into comm_sort(code,name) values('Q51','饼干类'),('Q52','饮料类');
                insert into account(corpid,busdate,organ,depart,resume,billid,code,sort,sum_price) values
                  ('100001',curdate() - interval weekday(curdate()) + 7 day,'0002','000201','销售','H5B1','H5G1','',100),('100001',curdate() - interval weekday(curdate()) + 6 day,'0002','000201','销售','H5B2','H5G1','',65),
                  ('100001',curdate() - interval weekday(curdate()) + 12 day,'0002','000201','销售','H5B3','H5G1','',20),('100001',curdate() - interval weekday(curdate()) + 11 day,'0002','000201','销售','H5B4','H5G1','',13),
                  ('100001','2002-07-01','0001','000101','销售','H5B5','H5G1','Q51',120),('100001','2002-07-01','0001','000101','销售','H5B6','H5G2','Q52',45);"), Program.zg.ErrorMessage);
            try
            {
                InFrame(frame =>
                {
                    w_graph_sell_ztb w = Sheet<w_graph_sell_ztb>(frame, "星期销售图", out _);
                    Assert.True(QueryInDialog(w, new xdic("organ", "0002", "nums", "3")));
                    Chart chart = w.Controls.OfType<Chart>().Single();
                    // 总金额 draws a height (total / 7 + 200) and writes its second value, the week's total (#VALY2)
                    Assert.True(Shows(chart, "165") && Shows(chart, "33"));
                    // The plotted heights must not be written: 165/7+200 is 223.57 and 33/7+200 is
                    // 204.71.
                    Assert.False(Shows(chart, "223.57") || Shows(chart, "204.71"));
                    int[] li_tops = { Top(chart, "33"), Top(chart, "13"), Top(chart, "20") }; // the week's 周三 20, 周四 13 stacked on it, the total over the stack
                    // A smaller top is higher on the picture: the total over 13, and 13 over 20 at
                    // the foot of the stack.
                    Assert.True(li_tops[0] >= 0 && li_tops[0] < li_tops[1] && li_tops[1] < li_tops[2], string.Join(", ", li_tops));
                    w_graph_sell_sorttb pie = Sheet<w_graph_sell_sorttb>(frame, "类别销售占比", out _);
                    Assert.True(QueryInDialog(pie, new xdic("startdate", "2002-07-01", "enddate", "2002-07-01", "organ", "0001", "item", "大类")));
                    Chart slices = (Chart)pie.Controls.Find("chart1", true).Single();
                    Assert.True(Shows(slices, "[Q51]饼干类: 120") && Shows(slices, "[Q52]饮料类: 45")); // #VALX: #VAL on each slice
                });
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }

        [Fact]
        public void ChartsMadeSmallerWithTheirSheetDrawTheirPictureAgain()
        {
            InFrame(frame =>
            {
                foreach (Form w in new Form[] { Sheet<w_graph_waste_yyjk>(frame, "营业监控", out _), Sheet<w_graph_waste_sdrtb>(frame, "时段同比", out _), Sheet<w_graph_sellml_hb>(frame, "毛利环比", out _),
                    Sheet<w_graph_sell_ztb>(frame, "星期销售图", out _), Sheet<w_graph_line_kdsd>(frame, "客单时段图", out _), Sheet<w_graph_line_kdsdzb>(frame, "客单时段占比", out _) })
                {
                    Chart[] charts = w.Controls.Find("chart1", true).Concat(w.Controls.Find("chart2", true)).Cast<Chart>().ToArray();
                    // Pumps messages for about 200 ms so the sheets finish laying out and painting
                    // before the Paint handlers start counting.
                    for (int i = 0; i < 10; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
                    var drawn = charts.ToDictionary(c => c, c => Rectangle.Empty);
                    // Each chart's painted clip rectangles are joined into one.
                    foreach (Chart c in charts) c.Paint += (s, e) => drawn[c] = Rectangle.Union(drawn[c], e.ClipRectangle);
                    w.Size = new Size(w.Width * 2 / 3, w.Height * 2 / 3); // the sheet's border dragged in
                    for (int i = 0; i < 10; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
                    // Making a control smaller uncovers nothing new, so a chart whose whole client
                    // area is not painted again leaves its union short of its new rectangle.
                    Assert.True(charts.All(c => drawn[c].Contains(c.ClientRectangle)), w.Text + ": " + string.Join(", ", charts.Select(c => drawn[c] + " of " + c.ClientRectangle)));
                }
            });
        }

        [Fact]
        public void DayChartsSmoothedCurveStaysAboveItsAxis()
        {
            const string clean = "delete from sell_waste_all where posid='H4P1'; delete from commodity where code='H4G2';";
            // One sale of 100 at 08:30 on the first day, and sales of 1 at 09:30 and 10:30 on the
            // second.
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into commodity(code,name) values('H4G2','曲线测试品');
                insert into sell_waste_all(selldate,posid,receid,receipt,type,depart,code,amount,sum_sell) values('2002-05-14 08:30','H4P1','H4','1','单品销售','000101','H4G2',1,100),
                  ('2002-05-13 09:30','H4P1','H4','2','单品销售','000101','H4G2',1,1),('2002-05-13 10:30','H4P1','H4','3','单品销售','000101','H4G2',1,1);"), Program.zg.ErrorMessage);
            try
            {
                InFrame(frame =>
                {
                    w_graph_line_day w = Sheet<w_graph_line_day>(frame, "日时段对比图", out _);
                    // The start date falls after the end date; the two days are compared, each as
                    // its own series.
                    Assert.True(QueryInDialog(w, new xdic("startdate", "2002-05-14", "enddate", "2002-05-13", "organ", "0001")));
                    Chart chart = (Chart)w.Controls.Find("chart1", true).Single();
                    Assert.Equal(new[] { 0.0, 0.0 }, chart.Series[0].Points.Skip(1).Select(p => p.YValues[0])); // a high point, then two zero ones: the curve swings down past the second
                    using (Bitmap picture = new Bitmap(chart.Width, chart.Height))
                    {
                        chart.DrawToBitmap(picture, chart.ClientRectangle);
                        Func<int, int, bool> black = (x, y) => picture.GetPixel(x, y).ToArgb() == Color.Black.ToArgb();
                        int li_axis = Enumerable.Range(0, picture.Height).OrderByDescending(y => Enumerable.Range(0, picture.Width).Count(x => black(x, y))).First(); // the longest black line
                        // Counts pixels of the first curve's colour on the rows strictly under the
                        // axis.
                        int li_under = (from x in Enumerable.Range(0, picture.Width) from y in Enumerable.Range(li_axis + 1, picture.Height - li_axis - 1) where picture.GetPixel(x, y).ToArgb() == Color.SteelBlue.ToArgb() select y).Count();
                        Assert.True(li_under == 0, li_under + " pixels of the curve under the axis at " + li_axis);
                    }
                });
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }

        [Fact]
        public void DayChartsCurvesRunWholeBetweenEqualTopAndZeroPoints()
        {
            const string clean = "delete from sell_waste_all where posid='H5P1'; delete from commodity where code='H5G2';";
            // receipts by hour, 9 to 13: the 14th's 2, 0, 0, 1; the 13th's 1, 1, 2, 2
            string ls_sales = string.Join(",", new[] { "14 09:10", "14 09:20", "14 12:10", "13 09:10", "13 10:10", "13 11:10", "13 11:20", "13 12:10", "13 12:20" }.Select((t, i) => $"('2002-05-{t}','H5P1','H5','{i}','单品销售','000101','H5G2',1,10)"));
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + "insert into commodity(code,name) values('H5G2','曲线测试品'); insert into sell_waste_all(selldate,posid,receid,receipt,type,depart,code,amount,sum_sell) values" + ls_sales + ";"), Program.zg.ErrorMessage);
            try
            {
                InFrame(frame =>
                {
                    w_graph_line_day w = Sheet<w_graph_line_day>(frame, "日时段对比图", out _);
                    Assert.True(QueryInDialog(w, new xdic("startdate", "2002-05-14", "enddate", "2002-05-13", "organ", "0001")));
                    Chart chart = (Chart)w.Controls.Find("chart1", true).Single();
                    // Series 1 is the 13th: hours 9 to 12 with 1, 1, 2, 2 receipts.
                    Assert.Equal(new[] { 1.0, 1, 2, 2 }, chart.Series[1].Points.Select(p => p.YValues[0]));
                    using (Bitmap picture = new Bitmap(chart.Width, chart.Height))
                    {
                        chart.DrawToBitmap(picture, chart.ClientRectangle);
                        Func<int, int, Color, bool> ink = (x, y, c) => picture.GetPixel(x, y).ToArgb() == c.ToArgb();
                        int li_axis = Enumerable.Range(0, picture.Height).OrderByDescending(y => Enumerable.Range(0, picture.Width).Count(x => ink(x, y, Color.Black))).First(); // the axes: the longest black lines
                        // The column holding the most black is taken as the value axis.
                        int li_left = Enumerable.Range(0, picture.Width).OrderByDescending(x => Enumerable.Range(0, picture.Height).Count(y => ink(x, y, Color.Black))).First();
                        int li_top = li_axis - Enumerable.Range(0, picture.Height).Count(y => ink(li_left, y, Color.Black)); // a row over the value axis' top, where a curve drawn at the top point has its upper half
                        foreach (Color c in new[] { Color.SteelBlue, Color.OrangeRed }) // the 14th's (2, 0, 0, 1), the 13th's (1, 1, 2, 2)
                        {
                            // The columns right of the value axis where this colour shows between
                            // li_top and the axis.
                            int[] li_x = Enumerable.Range(li_left + 1, picture.Width - li_left - 1).Where(x => Enumerable.Range(li_top, li_axis - li_top + 1).Any(y => ink(x, y, c))).ToArray();
                            // The curve must cover more than half the width without a gap: columns
                            // 50 to 300 must all be there, 251 of them.
                            Assert.True(li_x.Length > (picture.Width - li_left) / 2 && li_x.Length == li_x.Max() - li_x.Min() + 1, c.Name + ": a gap in the curve, drawn at " + li_x.Length + " of the columns from " + li_x.Min() + " to " + li_x.Max());
                            Assert.False(Enumerable.Range(0, picture.Width).Any(x => Enumerable.Range(li_axis + 1, picture.Height - li_axis - 1).Any(y => ink(x, y, c))), c.Name + " under the axis");
                        }
                        Assert.False(Enumerable.Range(0, picture.Width).Any(x => ink(x, li_axis, Color.OrangeRed)), "the 13th's curve on the axis"); // none of its figures is 0
                    }
                });
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }

        [Fact]
        public void StockLedgerListsTheLinesOfTheTypedDatesStoreAndDepartment()
        {
            // One line falls on another day, and two fall on the day queried but in another
            // department or store.
            const string clean = "delete from account where code='H3G2'; delete from commodity where code='H3G2';";
            Assert.True(Program.zg.ExecuteSQLTransaction(clean + @"insert into commodity(code,name) values('H3G2','台帐测试品');
                insert into account(corpid,busdate,organ,depart,resume,billid,code,amount) values('100001','2002-06-08','0001','000101','销售','H3B1','H3G2',1),
                  ('100001','2002-06-15','0001','000101','销售','H3B2','H3G2',1),('100001','2002-06-15','0001','000102','销售','H3B3','H3G2',1),('100001','2002-06-15','0002','000201','销售','H3B4','H3G2',1);"), Program.zg.ErrorMessage);
            try
            {
                w_acc_jxctz w = Open<w_acc_jxctz>("APP_021549");
                DateTime ld_day = new DateTime(2002, 6, 15);
                // Only H3B2 matches the day, store 0001, department 000101 and the code.
                Assert.True(QueryInDialog(w, new xdic("startdate", ld_day, "enddate", ld_day, "organ", "0001", "depart", "000101", "code", "H3G2")));
                Assert.Equal(new[] { "H3B2" }, Column(w.dw_report, "billid", "code='H3G2'"));
                w.Close();
            }
            finally { Program.zg.ExecuteSQLTransaction(clean); }
        }
    }
}
