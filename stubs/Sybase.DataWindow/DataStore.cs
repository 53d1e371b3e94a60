// Stands in for Sybase.DataWindow.DataStore: a DataWindow without a window.
using System;

namespace Sybase.DataWindow
{
    public class DataStore : IDataWindowBase, IDisposable
    {
        internal readonly Dw Dw = new Dw();

        public string LibraryList
        {
            get => Dw.Library;
            set { Dw.Library = value ?? string.Empty; if (Dw.Object != string.Empty && Dw.Def.Cols.Count == 0) Dw.Load(Dw.Object); }
        }

        public string DataWindowObject { get => Dw.Object; set => Dw.Load(value); }
        public string Describe(string path) => Dw.Describe(path);
        public int ImportString(string text, FileSaveAsType type = FileSaveAsType.Text) => Dw.ImportString(text, type);
        public int SaveAs(string file, FileSaveAsType type) => Dw.SaveAs(file, type);
        public int RowsMove(int start, int end, DataBuffer from, IDataWindowBase target, int before, DataBuffer to) => Dw.RowsMove(start, end, from, DataWindowControl.Of(target), before, to);
        public void Dispose() => Dw.Reset();
    }
}
