// Stands in for the DevExpress spreadsheet (workbook, worksheet, cell, SpreadsheetControl): workbooks are loaded, read, written and saved by NPOI.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using DevExpress.XtraSpreadsheet.API.Native.Implementation;

namespace DevExpress.Office
{
    public enum DocumentUnit { Inch }
}

namespace DevExpress.Spreadsheet
{
    public enum SearchBy { Rows, Columns }
    public enum SearchIn { Values }
    public enum MergeCellsMode { ByRows, ByColumns }
    public enum PageOrientation { Portrait, Landscape }

    public class SearchOptions
    {
        public SearchBy SearchBy { get; set; }
        public SearchIn SearchIn { get; set; }
        public bool MatchEntireCellContents { get; set; }
    }

    /// <summary>A workbook: an xlsx or xls file, or a new xlsx with one empty sheet.</summary>
    public class Workbook
    {
        internal readonly IWorkbook Book;
        // Styles made by a cell change, by the style changed and the change, so equal changes share one style.
        internal readonly Dictionary<string, ICellStyle> Styles = new Dictionary<string, ICellStyle>();

        internal Workbook(string path)
        {
            if (path == null)
            {
                Book = new XSSFWorkbook();
                Book.CreateSheet("Sheet1");
            }
            else
            {
                using (FileStream fs = File.OpenRead(path)) Book = WorkbookFactory.Create(fs);
            }
            Worksheets = Enumerable.Range(0, Book.NumberOfSheets).Select(i => new Worksheet(this, Book.GetSheetAt(i))).ToList();
        }

        public IList<Worksheet> Worksheets { get; }

        public void SaveDocument(string path)
        {
            using (FileStream fs = File.Create(path)) Book.Write(fs, false);
        }
    }

    public class Worksheet
    {
        internal readonly Workbook Owner;
        internal readonly ISheet Sheet;

        internal Worksheet(Workbook owner, ISheet sheet)
        {
            Owner = owner;
            Sheet = sheet;
            Rows = new RowCollection(sheet);
            PrintOptions = new PrintOptions(sheet);
            ActiveView = new WorksheetView(sheet);
        }

        public Cell this[int row, int column] => new Cell(this, row, column);
        // The worksheet's own indexer serves as its cell collection.
        public Worksheet Cells => this;
        public RowCollection Rows { get; }
        public PrintOptions PrintOptions { get; }
        public WorksheetView ActiveView { get; }

        public IEnumerable<Cell> Search(string text, SearchOptions options)
        {
            IEnumerable<ICell> cells = Enumerable.Range(Sheet.FirstRowNum, Sheet.LastRowNum - Sheet.FirstRowNum + 1)
                .Select(r => Sheet.GetRow(r)).Where(r => r != null).SelectMany(r => r.Cells);
            if (options.SearchBy == SearchBy.Columns) cells = cells.OrderBy(c => c.ColumnIndex).ThenBy(c => c.RowIndex);
            foreach (ICell c in cells.ToList())
            {
                Cell cell = new Cell(this, c.RowIndex, c.ColumnIndex);
                string ls_value = cell.Value?.ToString();
                if (ls_value == null) continue;
                if (options.MatchEntireCellContents ? string.Equals(ls_value, text, StringComparison.OrdinalIgnoreCase)
                    : ls_value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                    yield return cell;
            }
        }

        // The callers pass one cell, and one cell is already its own merged area.
        public void MergeCells(Cell range, MergeCellsMode mode) { }

        /// <summary>Freezes the rows from the top through the given row index.</summary>
        public void FreezeRows(int rowOffset) => Sheet.CreateFreezePane(0, rowOffset + 1);
    }

    public class RowCollection
    {
        readonly ISheet sheet;
        internal RowCollection(ISheet sheet) { this.sheet = sheet; }

        /// <summary>Inserts empty rows that take the height and cell styles of the row above.</summary>
        public void Insert(int index, int count)
        {
            if (index <= sheet.LastRowNum) sheet.ShiftRows(index, sheet.LastRowNum, count, true, false);
            IRow above = index > 0 ? sheet.GetRow(index - 1) : null;
            if (above == null) return;
            for (int i = index; i < index + count; i++)
            {
                IRow row = sheet.CreateRow(i);
                row.Height = above.Height;
                foreach (ICell c in above.Cells) row.CreateCell(c.ColumnIndex).CellStyle = c.CellStyle;
            }
        }
    }

    public class PrintOptions
    {
        readonly ISheet sheet;
        internal PrintOptions(ISheet sheet) { this.sheet = sheet; }
        /// <summary>
        /// CenterHorizontally can only be set in this stub, and the value goes straight to the
        /// sheet's print setup, whereas DevExpress also lets it be read back.
        /// </summary>
        public bool CenterHorizontally { set => sheet.HorizontallyCenter = value; }
    }

    public class WorksheetView
    {
        readonly ISheet sheet;
        internal WorksheetView(ISheet sheet) { this.sheet = sheet; Margins = new WorksheetMargins(sheet); }
        public WorksheetMargins Margins { get; }
        // Excel's paper codes are the Windows paper kinds.
        public System.Drawing.Printing.PaperKind PaperKind { set => sheet.PrintSetup.PaperSize = (short)value; }
        /// <summary>
        /// Orientation can only be set here, while DevExpress also lets it be read; Landscape sets
        /// the sheet's landscape flag, and Portrait clears it.
        /// </summary>
        public PageOrientation Orientation { set => sheet.PrintSetup.Landscape = value == PageOrientation.Landscape; }
    }

    /// <summary>Page margins in inches.</summary>
    public class WorksheetMargins
    {
        readonly ISheet sheet;
        internal WorksheetMargins(ISheet sheet) { this.sheet = sheet; }
        /// <summary>
        /// These setters always take the value as inches and hand it to the sheet unchanged,
        /// whatever Unit is set on the control; DevExpress measures margins in the document's
        /// chosen unit.
        /// </summary>
        public float Left { set => sheet.SetMargin(MarginType.LeftMargin, value); }
        public float Right { set => sheet.SetMargin(MarginType.RightMargin, value); }
        public float Top { set => sheet.SetMargin(MarginType.TopMargin, value); }
        public float Bottom { set => sheet.SetMargin(MarginType.BottomMargin, value); }
    }

    /// <summary>A cell value: text, a number, a date or a truth value.</summary>
    public class CellValue
    {
        internal readonly object Raw;
        CellValue(object raw) { Raw = raw; }

        public static CellValue TryCreateFromObject(object value)
        {
            switch (value)
            {
                case null: return null;
                case CellValue v: return v;
                case string _:
                case bool _:
                case DateTime _: return new CellValue(value);
                case IConvertible c when c.GetTypeCode() >= TypeCode.SByte && c.GetTypeCode() <= TypeCode.Decimal:
                    return new CellValue(Convert.ToDouble(value));
                default: return new CellValue(value.ToString());
            }
        }

        public static implicit operator CellValue(string value) => new CellValue(value);
        public static implicit operator CellValue(double value) => new CellValue(value);
        public override string ToString() => Convert.ToString(Raw);
    }

    public interface Formatting
    {
        Alignment Alignment { get; }
    }

    /// <summary>An alignment is also the formatting it came from, so it can be copied to another cell.</summary>
    public class Alignment : Formatting
    {
        readonly Cell cell;
        internal Alignment(Cell cell) { this.cell = cell; }
        Alignment Formatting.Alignment => this;
        public HorizontalAlignment Horizontal
        {
            get => cell.Style.Alignment;
            set => cell.Restyle("ha" + value, (s, f) => s.Alignment = value);
        }
        public VerticalAlignment Vertical
        {
            get => cell.Style.VerticalAlignment;
            set => cell.Restyle("va" + value, (s, f) => s.VerticalAlignment = value);
        }
    }

    public class Cell
    {
        readonly Worksheet sheet;
        readonly int column;

        internal Cell(Worksheet sheet, int row, int column)
        {
            this.sheet = sheet;
            RowIndex = row;
            this.column = column;
        }

        public int RowIndex { get; }

        ICell Find() => sheet.Sheet.GetRow(RowIndex)?.GetCell(column);

        ICell Make()
        {
            IRow row = sheet.Sheet.GetRow(RowIndex) ?? sheet.Sheet.CreateRow(RowIndex);
            return row.GetCell(column) ?? row.CreateCell(column);
        }

        internal IWorkbook Book => sheet.Owner.Book;
        internal ICellStyle Style => Find()?.CellStyle ?? Book.GetCellStyleAt(0);

        /// <summary>Blank cells have no value (null).</summary>
        public CellValue Value
        {
            // A cell that does not exist, or one whose value or cached formula result is an error
            // or blank, gives null in this stub, whereas DevExpress gives CellValue.Empty rather
            // than null.
            get
            {
                ICell c = Find();
                if (c == null) return null;
                switch (c.CellType == CellType.Formula ? c.CachedFormulaResultType : c.CellType)
                {
                    case CellType.String: return c.StringCellValue;
                    case CellType.Numeric:
                        return DateUtil.IsCellDateFormatted(c) ? CellValue.TryCreateFromObject(c.DateCellValue) : c.NumericCellValue;
                    case CellType.Boolean: return CellValue.TryCreateFromObject(c.BooleanCellValue);
                    default: return null;
                }
            }
            set
            {
                ICell c = Make();
                switch (value?.Raw)
                {
                    case null: c.SetBlank(); break;
                    case string s: c.SetCellValue(s); break;
                    case bool b: c.SetCellValue(b); break;
                    case DateTime d:
                        c.SetCellValue(d);
                        if (!DateUtil.IsCellDateFormatted(c)) NumberFormat = d.TimeOfDay == TimeSpan.Zero ? "yyyy-mm-dd" : "yyyy-mm-dd hh:mm:ss";
                        break;
                    case double n: c.SetCellValue(n); break;
                }
            }
        }

        public NativeActualFont Font => new NativeActualFont(this);
        public Alignment Alignment => new Alignment(this);

        public Color FillColor
        {
            get => Style.FillPattern == FillPattern.NoFill ? Color.Empty : ToColor(Style.FillForegroundColorColor);
            set => Restyle("fill" + value.ToArgb(), (s, f) =>
            {
                if (s is XSSFCellStyle xs) xs.SetFillForegroundColor(new XSSFColor(new[] { value.R, value.G, value.B }));
                else s.FillForegroundColor = Similar(value);
                s.FillPattern = FillPattern.SolidForeground;
            });
        }

        /// <summary>The row height in points.</summary>
        public double RowHeight
        {
            get => sheet.Sheet.GetRow(RowIndex)?.HeightInPoints ?? sheet.Sheet.DefaultRowHeightInPoints;
            set => (sheet.Sheet.GetRow(RowIndex) ?? sheet.Sheet.CreateRow(RowIndex)).HeightInPoints = (float)value;
        }

        public string NumberFormat
        {
            get => Style.GetDataFormatString();
            set => Restyle("nf" + value, (s, f) => s.DataFormat = Book.CreateDataFormat().GetFormat(value));
        }

        public string FormulaInvariant
        {
            get
            {
                ICell c = Find();
                return c != null && c.CellType == CellType.Formula ? "=" + c.CellFormula : string.Empty;
            }
        }

        /// <summary>The column width in characters.</summary>
        public double ColumnWidth => sheet.Sheet.GetColumnWidth(column) / 256.0;

        /// <summary>Gives the cell the style it has with one change made; its font is copied first when the change is to the font.</summary>
        internal void Restyle(string change, Action<ICellStyle, IFont> edit)
        {
            ICell c = Make();
            string key = c.CellStyle.Index + "|" + change;
            if (!sheet.Owner.Styles.TryGetValue(key, out ICellStyle style))
            {
                style = Book.CreateCellStyle();
                style.CloneStyleFrom(c.CellStyle);
                IFont font = null;
                if (change.StartsWith("font"))
                {
                    IFont old = c.CellStyle.GetFont(Book);
                    font = Book.CreateFont();
                    font.FontName = old.FontName;
                    font.FontHeight = old.FontHeight;
                    font.IsBold = old.IsBold;
                    font.IsItalic = old.IsItalic;
                    font.Underline = old.Underline;
                    font.Color = old.Color;
                    if (font is XSSFFont xf && ((XSSFFont)old).GetXSSFColor() != null) xf.SetColor(((XSSFFont)old).GetXSSFColor());
                    style.SetFont(font);
                }
                edit(style, font);
                sheet.Owner.Styles[key] = style;
            }
            c.CellStyle = style;
        }

        internal short Similar(Color value) => ((HSSFWorkbook)Book).GetCustomPalette().FindSimilarColor(value.R, value.G, value.B).Indexed;

        internal static Color ToColor(IColor color)
        {
            byte[] rgb = color is XSSFColor x ? x.RGB : (color as HSSFColor)?.GetTriplet();
            return rgb == null ? Color.Black : Color.FromArgb(rgb[0], rgb[1], rgb[2]);
        }
    }
}

namespace DevExpress.XtraSpreadsheet.API.Native.Implementation
{
    using DevExpress.Spreadsheet;

    /// <summary>The font of one cell, read from and written to its style.</summary>
    public class NativeActualFont
    {
        readonly Cell cell;
        internal NativeActualFont(Cell cell) { this.cell = cell; }

        IFont Current => cell.Style.GetFont(cell.Book);

        public Color Color
        {
            get => Cell.ToColor(Current is XSSFFont xf ? xf.GetXSSFColor() : ((HSSFFont)Current).GetHSSFColor((HSSFWorkbook)cell.Book));
            set => cell.Restyle("fontc" + value.ToArgb(), (s, f) =>
            {
                if (f is XSSFFont xf) xf.SetColor(new XSSFColor(new[] { value.R, value.G, value.B }));
                else f.Color = cell.Similar(value);
            });
        }

        public double Size
        {
            get => Current.FontHeightInPoints;
            set => cell.Restyle("fonts" + value, (s, f) => f.FontHeightInPoints = value);
        }

        public bool Bold
        {
            get => Current.IsBold;
            set => cell.Restyle("fontb" + value, (s, f) => f.IsBold = value);
        }
    }
}

namespace DevExpress.XtraSpreadsheet
{
    using DevExpress.Spreadsheet;

    /// <summary>The on-screen spreadsheet: a plain control that holds its workbook.</summary>
    public class SpreadsheetControl : System.Windows.Forms.Control, DevExpress.XtraPrinting.IPrintable
    {
        public Workbook Document { get; private set; } = new Workbook(null);
        /// <summary>
        /// Unit is only stored here and nothing reads it, unlike DevExpress, where it sets the unit
        /// used for measurements such as page margins.
        /// </summary>
        public DevExpress.Office.DocumentUnit Unit { get; set; }
        /// <summary>
        /// ActiveWorksheet follows the active sheet index that NPOI read from the file, or sheet 0
        /// for a new workbook, so it stays within the worksheet list built when the workbook
        /// loaded.
        /// </summary>
        public Worksheet ActiveWorksheet => Document.Worksheets[Document.Book.ActiveSheetIndex];

        public void LoadDocument(string path) => Document = new Workbook(path);
        public void CreateNewDocument() => Document = new Workbook(null);
        public void SaveDocument(string path) => Document.SaveDocument(path);
    }
}
