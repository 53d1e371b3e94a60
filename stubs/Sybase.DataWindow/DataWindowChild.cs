// Stands in for Sybase.DataWindow.DataWindowChild: the rows of a column's drop-down DataWindow.
using System;

namespace Sybase.DataWindow
{
    public class DataWindowChild : IDataWindowBase
    {
        internal readonly Dw Dw = new Dw();

        internal DataWindowChild() { }

        public int RowCount => Dw.B.P.Count;
        public int CurrentRow => Dw.Current;
        /// <summary>
        /// Any row number is taken and 1 returned, where PowerBuilder's SetRow gives -1 for a row
        /// out of range.
        /// </summary>
        public int SetRow(int row) { Dw.Current = row; return 1; }
        public string Describe(string path) => Dw.Describe(path);
        public bool IsItemNull(int row, string col) => Dw.GetItem(row, col) == null;
        public string GetItemString(int row, string col) => Dw.GetString(row, col, DataBuffer.Primary, false);
        public double GetItemDouble(int row, string col) => (double)Dw.GetNumber(row, col, DataBuffer.Primary, false);
        public DateTime GetItemDateTime(int row, string col) => Dw.GetDate(row, col, DataBuffer.Primary, false);
        public int SetItemString(int row, string col, object value) { Dw.SetItem(row, col, value); return 1; }
        public int InsertRow(int before) => Dw.InsertRow(before);
        public int DeleteRow(int row) => Dw.DeleteRow(row);
        public int FindRow(string expr, int start, int end) => Dw.FindRow(expr, start, end);
        public int SetFilter(string expr) { Dw.Def.Dw["table.filter"] = expr ?? string.Empty; return 1; }
        public int Filter() => Dw.Filter();
        public int Reset() { Dw.Reset(); return 1; }
        public int ImportString(string text, FileSaveAsType type = FileSaveAsType.Text) => Dw.ImportString(text, type);
        public int ImportFile(string file, FileSaveAsType type = FileSaveAsType.Text) => Dw.ImportFile(file, type);
    }
}
