// Stands in for Sybase.DataWindow.DataWindowControl: a plain editable grid of the definition's visible columns; in print preview (DataWindow.Print.Preview=yes) the printed pages.
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;

namespace Sybase.DataWindow
{
    public class DataWindowControl : UserControl, IDataWindowBase
    {
        internal readonly Dw Dw = new Dw();
        readonly DataGridView grid = new DataGridView
        {
            Dock = DockStyle.Fill, VirtualMode = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
            AllowUserToResizeRows = false, RowHeadersWidth = 24, BackgroundColor = SystemColors.Window, BorderStyle = System.Windows.Forms.BorderStyle.None
        };
        readonly PrintPreviewControl preview = new PrintPreviewControl { Dock = DockStyle.Fill, Visible = false, UseAntiAlias = true };
        bool filling;
        int lastEdit;
        BandType band = BandType.Detail;

        public event ItemChangedEventHandler ItemChanged;
        public event ItemFocusChangedEventHandler ItemFocusChanged;
        public event RowFocusChangedEventHandler RowFocusChanged;
        public event RowFocusChangingEventHandler RowFocusChanging;
        public event ButtonClickedEventHandler ButtonClicked;

        public DataWindowControl()
        {
            Controls.Add(grid);
            Controls.Add(preview);
            Dw.Changed += Fill;
            grid.CellValueNeeded += (s, e) => e.Value = CellText(e.RowIndex + 1, grid.Columns[e.ColumnIndex].Name);
            grid.CellValuePushed += (s, e) => { if ((grid.EditingControl as IDataGridViewEditingControl)?.EditingControlValueChanged != false) ApplyEdit(e.RowIndex + 1, grid.Columns[e.ColumnIndex].Name, Convert.ToString(e.Value)); }; // an edit whose text nobody changed (a click opens one under Mono) hands nothing over, as the DataWindow's own edit raises no ItemChanged for it
            grid.CellFormatting += (s, e) => { if (Dw.Row(e.RowIndex + 1)?.Selected == true) e.CellStyle.BackColor = SystemColors.Highlight; };
            grid.CellValidating += (s, e) => e.Cancel = grid.IsCurrentCellInEditMode && (grid.EditingControl as IDataGridViewEditingControl)?.EditingControlValueChanged != false && Refused(grid.Columns[e.ColumnIndex].Name, Convert.ToString(e.FormattedValue)); // the edit stays open on its text
            grid.CurrentCellChanged += (s, e) => { if (!filling && grid.CurrentCell != null) Focus(grid.CurrentCell.RowIndex + 1, grid.Columns[grid.CurrentCell.ColumnIndex].Name); };
            grid.CellContentClick += (s, e) =>
            {
                if (e.RowIndex >= 0 && grid.Columns[e.ColumnIndex] is DataGridViewButtonColumn)
                    ButtonClicked?.Invoke(this, new ButtonClickedEventArgs(e.RowIndex + 1));
            };
            grid.MouseDown += (s, e) => { band = Hit().Band.Type; OnMouseDown(e); };
            grid.Click += (s, e) => OnClick(e);
            grid.DoubleClick += (s, e) => OnDoubleClick(e);
            grid.MouseUp += (s, e) => OnMouseUp(e);
            grid.MouseMove += (s, e) => OnMouseMove(e);
            grid.MouseWheel += (s, e) => OnMouseWheel(e);
            grid.KeyDown += (s, e) => { if (e.KeyCode != Keys.Enter) OnKeyDown(e); }; // Enter comes through ProcessCmdKey
            grid.EditingControlShowing += (s, e) => { e.Control.KeyDown -= EditKeyDown; e.Control.KeyDown += EditKeyDown; };
            grid.Enter += (s, e) => OnGotFocus(e); // the focus entering the grid, on the grid or on its cell's edit box, as the DataWindow's getfocus
        }

        /// <summary>Enter raises KeyDown, in an open edit too (whose text a handler takes with AcceptText), as the DataWindow's own edit does; a handled Enter, or one on text that its column's type refuses, stays from the grid, else the grid ends the edit and moves down.</summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Enter)
            {
                var e = new KeyEventArgs(keyData);
                OnKeyDown(e);
                if (e.Handled || EditRefused) return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>Esc in an open edit (which the grid's edit keeps under Mono) drops its text, as the DataWindow's own edit does: the item keeps its value, and no later AcceptText hands the text to ItemChanged.</summary>
        void EditKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape && grid.IsCurrentCellInEditMode) e.Handled = grid.CancelEdit();
        }

        void Fill(bool shape)
        {
            if (InvokeRequired) { BeginInvoke(new Action<bool>(Fill), shape); return; }
            filling = true;
            try
            {
                bool pages = Describe("DataWindow.Print.Preview").StartsWith("y", StringComparison.OrdinalIgnoreCase);
                preview.Visible = pages;
                grid.Visible = !pages;
                var kept = EditRefused ? new { grid.CurrentCell.RowIndex, grid.Columns[grid.CurrentCell.ColumnIndex].Name, grid.EditingControl.Text } : null; // text its column's type refused stays in its cell's edit
                if (shape || grid.Columns.Count == 0) Columns();
                if (pages) preview.Document = Document();
                grid.RowCount = grid.Columns.Count == 0 ? 0 : Dw.B.P.Count;
                if (Dw.Current > 0 && Dw.Current <= grid.RowCount && grid.Columns.Count > 0)
                {
                    var col = grid.Columns.Contains(Dw.CurrentColumn) && grid.Columns[Dw.CurrentColumn].Visible ? grid.Columns[Dw.CurrentColumn] : grid.Columns.GetFirstColumn(DataGridViewElementStates.Visible);
                    if (col != null) grid.CurrentCell = grid.Rows[Dw.Current - 1].Cells[col.Index];
                    if (kept != null && kept.RowIndex == Dw.Current - 1 && kept.Name == col?.Name && !grid.IsCurrentCellInEditMode && grid.BeginEdit(false)) grid.EditingControl.Text = kept.Text;
                }
                grid.Invalidate();
            }
            finally { filling = false; }
        }

        /// <summary>One grid column per visible column, computed field or button of the detail band, in x order, headed by its "_t" text.</summary>
        void Columns()
        {
            // An open edit would write its old text over the values that changed the shape; Mono's grid would leave the current cell of a row it has already dropped.
            // Mono's grid scrolls to a current cell by steps from the first row it shows, which its rows going with the columns put back to the first while its scroll bar stays: brought to the top first, it scrolls the current row set again below into view.
            grid.CancelEdit();
            if (grid.CurrentCell != null) grid.CurrentCell = grid.Rows[0].Cells[grid.CurrentCell.ColumnIndex];
            grid.CurrentCell = null;
            grid.Columns.Clear();
            var def = Dw.Def;
            var objs = def.Objs.Where(o => (o.Kind == "column" || o.Kind == "compute" || o.Kind == "button")
                && (o.Get("band", "detail").StartsWith("detail", StringComparison.OrdinalIgnoreCase))).ToList();
            if (!objs.Any(o => o.Kind == "column")) objs.InsertRange(0, def.Cols.Select(c => new DwObj { Kind = "column", P = { ["name"] = c.Name, ["tabsequence"] = "10" } }));
            bool ro = Describe("DataWindow.ReadOnly").StartsWith("y", StringComparison.OrdinalIgnoreCase);
            foreach (var o in objs.OrderBy(o => int.TryParse(o.Get("x"), out int x) ? x : 0))
            {
                DataGridViewColumn gc = o.Kind == "button" ? new DataGridViewButtonColumn { Text = o.Get("text", o.Name), UseColumnTextForButtonValue = true } : new DataGridViewTextBoxColumn();
                gc.Name = o.Name;
                gc.HeaderText = def.Obj(o.Name + "_t")?.Get("text") ?? o.Name;
                gc.Width = int.TryParse(o.Get("width"), out int w) ? Math.Max(30, w / 4) : 90;
                gc.Visible = !o.Get("visible", "1").StartsWith("0") && o.Get("width") != "0"; // a column of width 0 shows nothing, as in PowerBuilder
                string tab = o.Get("tabsequence", "0");
                gc.ReadOnly = ro || o.Kind != "column" || tab == "0" || tab == "32766" || o.Get("protect", "0").StartsWith("1");
                gc.SortMode = DataGridViewColumnSortMode.NotSortable;
                grid.Columns.Add(gc);
            }
        }

        string CellText(int row, string col)
        {
            var o = Dw.Def.Obj(col);
            if (o?.Kind == "button") return null;
            if (o?.Get("edit.password", "no").StartsWith("y", StringComparison.OrdinalIgnoreCase) == true) return new string('*', DwExpr.Str(Dw.Value(row, col)).Length); // a password edit shows stars
            try { return o != null && (o.Get("dddw.name") != null || o.Get("values") != null) ? Dw.LookupDisplay(row, col) : Dw.Def.Col(col)?.Type == "time" && Dw.Value(row, col) is DateTime t ? t.ToString("HH:mm:ss") : DwExpr.Str(Dw.Value(row, col)); } // a time column holds a time of day only
            catch (ArgumentException) { return string.Empty; }
        }

        /// <summary>A value typed by the user: ItemChanged decides; an accepted value goes into the buffer. A value rejected with the focus let go (the handler set the item itself) ends the edit as taken, as the DataWindow's AcceptText then succeeds.</summary>
        int ApplyEdit(int row, string col, string text)
        {
            if (Dw.Row(row) == null) return -1;
            if (Refused(col, text)) // typed by SetText: the cell's edit keeps the text, which AcceptText refuses again
            {
                if (!grid.IsCurrentCellInEditMode && grid.CurrentCell != null && grid.CurrentCell.RowIndex == row - 1 && grid.Columns[grid.CurrentCell.ColumnIndex].Name == col && grid.BeginEdit(false)) grid.EditingControl.Text = text;
                return lastEdit = -1;
            }
            var e = new ItemChangedEventArgs(row, col, text, 0);
            ItemChanged?.Invoke(this, e);
            lastEdit = e.Action == ItemChangedAction.RejectAndAllowFocusChange ? 1 : -1;
            if (e.Action != ItemChangedAction.Accept) { grid.InvalidateRow(row - 1); return -1; }
            try { Dw.SetItem(row, col, text); }
            catch (FormatException) { return -1; }
            return lastEdit = 1;
        }

        /// <summary>Whether typed text fits its column's type, as the DataWindow checks it before ItemChanged: a number column takes a number (or nothing). Refused: it does not, and a message says so.</summary>
        bool Fits(string col, string text)
        {
            var c = Dw.Def.Col(col);
            return c == null || !c.IsNumber || text.Trim() == string.Empty || DwExpr.IsNum(text);
        }

        bool EditRefused => grid.IsCurrentCellInEditMode && !Fits(grid.Columns[grid.CurrentCell.ColumnIndex].Name, grid.EditingControl.Text);

        bool Refused(string col, string text)
        {
            if (Fits(col, text)) return false;
            if (FindForm()?.Visible != false) MessageBox.Show((Dw.Def.Obj(col + "_t")?.Get("text") ?? col) + ": '" + text + "' 不是数值", "数据窗口", MessageBoxButtons.OK, MessageBoxIcon.Warning); // a sheet that has closed (no longer shown) says nothing more: its edit goes with it
            return true;
        }

        void Focus(int row, string col)
        {
            if (row != Dw.Current)
            {
                var c = new RowFocusChangingEventArgs(row);
                RowFocusChanging?.Invoke(this, c);
                if (c.Cancel) { BeginInvoke(new Action<bool>(Fill), false); return; }
                Dw.Current = row;
                RowFocusChanged?.Invoke(this, new RowFocusChangedEventArgs(row));
            }
            if (Dw.CurrentColumn == string.Empty) Dw.CurrentColumn = col;
            else if (!string.Equals(col, Dw.CurrentColumn, StringComparison.OrdinalIgnoreCase))
            {
                Dw.CurrentColumn = col;
                ItemFocusChanged?.Invoke(this, new ItemFocusChangedEventArgs(row, col, 0));
            }
        }

        ObjectAtPointer Hit()
        {
            var h = grid.HitTest(grid.PointToClient(Cursor.Position).X, grid.PointToClient(Cursor.Position).Y);
            var o = new ObjectAtPointer { RowNumber = h.RowIndex + 1 };
            string name = h.ColumnIndex >= 0 ? grid.Columns[h.ColumnIndex].Name : string.Empty;
            o.Band.Type = h.Type == DataGridViewHitTestType.ColumnHeader ? BandType.Header : h.RowIndex >= 0 ? BandType.Detail : BandType.Foreground;
            o.Gob.Name = o.Band.Type == BandType.Header ? name + "_t" : name;
            return o;
        }

        public ObjectAtPointer ObjectUnderMouse => Hit();
        public BandType CurrentBand => band;

        public string LibraryList
        {
            get => Dw.Library;
            set { Dw.Library = value ?? string.Empty; if (Dw.Object != string.Empty && Dw.Def.Cols.Count == 0) Dw.Load(Dw.Object); }
        }

        public string DataWindowObject { get => Dw.Object; set => Dw.Load(value); }
        public string ReadOnly { get => Describe("DataWindow.ReadOnly"); set => Modify("DataWindow.ReadOnly='" + value + "'"); }
        public DataWindowScrollBars ScrollBars { get => (DataWindowScrollBars)grid.ScrollBars; set => grid.ScrollBars = (ScrollBars)Math.Min((int)value, 3); }
        public new DataWindowBorderStyle BorderStyle
        {
            get => base.BorderStyle == System.Windows.Forms.BorderStyle.None ? DataWindowBorderStyle.None : DataWindowBorderStyle.FixedSingle;
            set => base.BorderStyle = value == DataWindowBorderStyle.None ? System.Windows.Forms.BorderStyle.None : value == DataWindowBorderStyle.FixedSingle || value == DataWindowBorderStyle.Box ? System.Windows.Forms.BorderStyle.FixedSingle : System.Windows.Forms.BorderStyle.Fixed3D;
        }
        public Icon Icon { get; set; }
        public bool TitleBar { get; set; }
        public bool ControlBox { get; set; }
        public bool MinimizeBox { get; set; }
        public bool MaximizeBox { get; set; }

        /// <summary>The column titles and one row as the grid draws them, with the horizontal scroll bar when the columns are wider than the width offered (beside a vertical one): an AutoSize control (a bill's foot) shows its current row whole.</summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            Size border = Size - ClientSize;
            int width = (grid.RowHeadersVisible ? grid.RowHeadersWidth : 0) + grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).Sum(c => c.Width);
            bool scroll = (grid.ScrollBars & System.Windows.Forms.ScrollBars.Horizontal) != 0 && proposedSize.Width > 0 && width > proposedSize.Width - border.Width - SystemInformation.VerticalScrollBarWidth;
            return new Size(width + border.Width, (grid.ColumnHeadersVisible ? grid.ColumnHeadersHeight : 0) + grid.RowTemplate.Height + (scroll ? SystemInformation.HorizontalScrollBarHeight : 0) + border.Height);
        }

        public int RowCount => Dw.B.P.Count;
        public int CurrentRow => Dw.Current;
        public int ModifiedCount => Dw.ModifiedCount;
        public int DeletedCount => Dw.B.D.Count;
        public int FilteredCount => Dw.B.F.Count;

        public bool IsItemNull(int row, string col, DataBuffer buffer = DataBuffer.Primary, bool original = false) => Dw.GetItem(row, col, buffer, original) == null;
        public string GetItemString(int row, string col, DataBuffer buffer = DataBuffer.Primary, bool original = false) => Dw.GetString(row, col, buffer, original);
        public double GetItemDouble(int row, string col, DataBuffer buffer = DataBuffer.Primary, bool original = false) => (double)Dw.GetNumber(row, col, buffer, original);
        public decimal GetItemDecimal(int row, string col, DataBuffer buffer = DataBuffer.Primary, bool original = false) => Dw.GetNumber(row, col, buffer, original);
        public DateTime GetItemDateTime(int row, string col, DataBuffer buffer = DataBuffer.Primary, bool original = false) => Dw.GetDate(row, col, buffer, original);
        public DateTime GetItemDate(int row, string col, DataBuffer buffer = DataBuffer.Primary, bool original = false) => Dw.GetDate(row, col, buffer, original).Date;
        public DateTime GetItemTime(int row, string col) => Dw.GetDate(row, col, DataBuffer.Primary, false);
        public int SetItem(int row, string col, object value) { Dw.SetItem(row, col, value); return 1; }
        public int SetItemString(int row, string col, object value) => SetItem(row, col, value);
        public int SetItemDouble(int row, string col, object value) => SetItem(row, col, value);
        public int SetItemDecimal(int row, string col, object value) => SetItem(row, col, value);
        public int SetItemDateTime(int row, string col, object value) => SetItem(row, col, value);
        public int SetItemDate(int row, string col, DateTime value) => SetItem(row, col, value.Date);
        public int SetItemTime(int row, string col, object value) => SetItem(row, col, value is TimeSpan t ? DateTime.Today.Add(t) : value);
        public int SetItemNull(int row, string col) => SetItem(row, col, null);

        public int InsertRow(int before = 0) => Dw.InsertRow(before);
        public int DeleteRow(int row) => Dw.DeleteRow(row);
        public int FindRow(string expr, int start, int end) => Dw.FindRow(expr, start, end);
        public int SetFilter(string expr) { Dw.Def.Dw["table.filter"] = expr ?? string.Empty; return 1; }
        public int Filter() => Dw.Filter();
        public int SetSort(string expr) { Dw.Def.Dw["table.sort"] = expr ?? string.Empty; return 1; }
        public int Sort() => Dw.Sort();
        public int Reset() { Dw.Reset(); return 1; }
        public int ResetUpdateStatus() { Dw.ResetUpdateStatus(); return 1; }
        /// <summary>Ends the edit of the current item; false when ItemChanged rejected the value. Called again from the ItemChanged of the edit being ended (as bill windows do), it takes nothing more, as the DataWindow's own edit does.</summary>
        public bool AcceptText()
        {
            if (accepting) return true;
            lastEdit = 1;
            accepting = true;
            try { return (!grid.IsCurrentCellInEditMode || grid.EndEdit()) && lastEdit == 1; }
            finally { accepting = false; }
        }
        bool accepting;
        public int SetText(string text) => ApplyEdit(Dw.Current, Dw.CurrentColumn, text);
        public int ShareData(IDataWindowBase target) { Dw.ShareData(Of(target)); return 1; }
        public int RowsMove(int start, int end, DataBuffer from, IDataWindowBase target, int before, DataBuffer to) => Dw.RowsMove(start, end, from, Of(target), before, to);
        public DataWindowChild GetChild(string col) => Dw.GetChild(col);
        public string Describe(string path) => Dw.Describe(path);
        public string Modify(string text) => Dw.Modify(text);
        public int Create(string syntax) { Dw.Object = string.Empty; Dw.SetDef(DwDef.Parse(syntax)); return 1; }
        public int ImportString(string text, FileSaveAsType type = FileSaveAsType.Text) => Dw.ImportString(text, type);
        public int SaveAs(string file, FileSaveAsType type) => Dw.SaveAs(file, type);
        public void SetRedrawOff() => Dw.Redraw = 1;
        public void SetRedrawOn() { Dw.Redraw = 0; Dw.Notify(true); }
        /// <summary>The grid marks the current row itself.</summary>
        public int SetRowFocusIndicator(RowFocusIndicator indicator) => 1;
        public bool IsSelected(int row) => Dw.Row(row)?.Selected == true;

        public int SelectRow(int row, bool select)
        {
            foreach (var r in row == 0 ? Dw.B.P : Dw.B.P.Skip(row - 1).Take(1)) r.Selected = select;
            grid.Invalidate();
            return 1;
        }

        public int SetColumn(string col)
        {
            Dw.CurrentColumn = col;
            Fill(false);
            return 1;
        }

        public int ScrollToRow(int row)
        {
            row = Math.Min(Math.Max(row, 1), RowCount);
            if (row > 0 && grid.Columns.Count > 0 && grid.RowCount >= row)
            {
                grid.CurrentCell = grid.Rows[row - 1].Cells[grid.CurrentCell?.ColumnIndex ?? grid.Columns.GetFirstColumn(DataGridViewElementStates.Visible)?.Index ?? 0];
                if (Dw.Current != row) Focus(row, grid.Columns[grid.CurrentCell.ColumnIndex].Name); // the grid's cell was on the row already (as after a retrieve): no CurrentCellChanged
            }
            else Dw.Current = row;
            return 1;
        }

        /// <summary>Prints the visible columns' header texts and rows, each value under its header.</summary>
        public int Print()
        {
            using (var doc = Document()) doc.Print();
            return 1;
        }

        /// <summary>The pages: the visible columns' header texts atop each page and the rows under them, each column at its grid width (or its longest text's) scaled to the page, on the printer DataWindow.Printer names (the default one when none).</summary>
        PrintDocument Document()
        {
            var cols = grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).ToList();
            var lines = new[] { cols.Select(c => c.HeaderText).ToArray() }
                .Concat(Enumerable.Range(1, RowCount).Select(r => cols.Select(c => CellText(r, c.Name)).ToArray())).ToList();
            int next = 1; // the next row's line; each page starts with the titles' line
            float[] widths = null; // each column's grid width, or its longest text's where that is wider
            var doc = new PrintDocument { DocumentName = Dw.Object };
            string printer = Describe("DataWindow.Printer");
            if (printer != "?" && printer != string.Empty) doc.PrinterSettings.PrinterName = printer;
            doc.BeginPrint += (s, e) => { next = 1; widths = null; };
            doc.PrintPage += (s, e) =>
            {
                // each value at its column's place under its header, the columns scaled down with their font to the page's printable width by the page's
                // transform: each text drawn in the font it was measured in, so inside its column (a smaller font draws wider than the measure scaled);
                // in points (the margins' hundredths of an inch × 0.72), the unit in which Mono's print surface draws text whatever the page's unit
                e.Graphics.PageUnit = GraphicsUnit.Point;
                widths = widths ?? cols.Select((c, i) => lines.Max(l => Math.Max(c.Width, e.Graphics.MeasureString(l[i], Font).Width + 8))).ToArray();
                float scale = Math.Min(1f, e.MarginBounds.Width * 0.72f / Math.Max(1f, widths.Sum())), y = e.MarginBounds.Top * 0.72f / scale;
                var state = e.Graphics.Save(); // the print surface's graphics serves every page
                e.Graphics.ScaleTransform(scale, scale);
                for (int l = 0; l < lines.Count && y < e.MarginBounds.Bottom * 0.72f / scale; l = l == 0 ? next : ++next, y += Font.Height)
                {
                    float x = e.MarginBounds.Left * 0.72f / scale;
                    for (int i = 0; i < cols.Count; x += widths[i++])
                        e.Graphics.DrawString(lines[l][i], Font, Brushes.Black, x, y);
                }
                e.Graphics.Restore(state);
                e.HasMorePages = next < lines.Count;
            };
            return doc;
        }

        internal static Dw Of(IDataWindowBase x) => (x as DataWindowControl)?.Dw ?? (x as DataStore)?.Dw ?? (x as DataWindowChild)?.Dw;
    }
}
