// Stands in for the Sybase DataWindow .NET enums, event arguments and handlers.
using System;

namespace Sybase.DataWindow
{
    public enum ItemChangedAction
    {
        Accept = 0, AcceptText = 0, Accepted = 0, SetData = 0, NoAction = 0, NotValidated = 0,
        Reject = 1, RejectData = 1, RejectDataValue = 1, Suppress = 1,
        // Apply and SetText keep the values the handler set in place of the typed text, as their callers say.
        RejectAndAllowFocusChange = 2, SkipItem = 2, Apply = 2, SetText = 2
    }

    public enum DataWindowScrollBars
    {
        None = 0, NoScrollBar = 0, ScrollBarsOff = 0,
        Horizontal = 1, HScroll = 1, HorizontalOnly = 1, HorizontalScrollBar = 1, SmallHorizontalScrollBar = 1, FullHorizontal = 1,
        Vertical = 2, VerticalOnly = 2, VScrollBar = 2, VerticalScrollBar = 2, VerticalScrollBarOnRight = 2,
        Both = 3, HorizontalVertical = 3, RightAndBottom = 3, Always = 3
    }

    public enum FileSaveAsType
    {
        Text = 0, TEXT = 0, Tab = 0, Csv, Sql, PSReport, Powerbuilder = PSReport, XmlWithBlob, Xml, XML = Xml,
        DataWindow, JSON, HtmlTable, HTML = HtmlTable, Xlsx
    }

    /// <summary>The import formats, valued as the FileSaveAsType that ImportFile/ImportString read.</summary>
    public enum ImportFileFormat { Text = FileSaveAsType.Text }

    public enum DataBuffer { Primary, Deleted, Filtered }

    public enum DataWindowBorderStyle { None, Box, FixedSingle, Fixed3D, Raised }

    public enum RowStatus { NotModified, DataModified, New, NewModified, NewAndModified = NewModified }

    public enum BandType { Detail, Header, Footer, Foreground }

    public enum RowFocusIndicator
    {
        Off, NoIndicator = Off, FocusRect, Rectangle = FocusRect, Hand, HandPoint = Hand, HandPointIndicator = Hand, Picture
    }

    public class ItemEventArgs : EventArgs
    {
        public ItemEventArgs(int row, string column) { RowNumber = row; ColumnName = column; }
        public int RowNumber { get; }
        public string ColumnName { get; }
    }

    public class ItemChangedEventArgs : ItemEventArgs
    {
        public ItemChangedEventArgs(int row, string column, string data, int columnId) : base(row, column) { Data = data; }
        public string Data { get; }
        public ItemChangedAction Action { get; set; }
    }

    public class ItemFocusChangedEventArgs : ItemEventArgs
    {
        public ItemFocusChangedEventArgs(int row, string column, int columnId) : base(row, column) { }
    }

    public class RowFocusChangedEventArgs : EventArgs
    {
        public RowFocusChangedEventArgs(int row) { RowNumber = row; }
        public int RowNumber { get; }
    }

    public class RowFocusChangingEventArgs : EventArgs
    {
        public RowFocusChangingEventArgs(int newRow) { NewRowNumber = newRow; }
        public int NewRowNumber { get; }
        public bool Cancel { get; set; }
    }

    public class ButtonClickedEventArgs : EventArgs
    {
        public ButtonClickedEventArgs(int row) { Row = row; }
        public int Row { get; }
    }

    public delegate void ItemChangedEventHandler(object sender, ItemChangedEventArgs e);
    public delegate void ItemFocusChangedEventHandler(object sender, ItemFocusChangedEventArgs e);
    public delegate void RowFocusChangedEventHandler(object sender, RowFocusChangedEventArgs e);
    public delegate void RowFocusChangingEventHandler(object sender, RowFocusChangingEventArgs e);
    public delegate void ButtonClickedEventHandler(object sender, ButtonClickedEventArgs e);

    /// <summary>A named object of the definition (column, text, compute ...) under the mouse.</summary>
    public class GraphicObject
    {
        public string Name { get; set; } = string.Empty;
    }

    public class Band
    {
        public BandType Type { get; set; }
    }

    public class DataWindowMouseMoveEventArgs : EventArgs
    {
        public GraphicObject Gob { get; set; } = new GraphicObject();
        public Band Band { get; set; } = new Band();
        public int RowNumber { get; set; }
    }

    /// <summary>What lies under the mouse: the object, its band and the row.</summary>
    public class ObjectAtPointer : DataWindowMouseMoveEventArgs
    {
    }

    /// <summary>Anything whose row buffers can be shared: a control, a store or a child.</summary>
    public interface IDataWindowBase
    {
    }

    public class DataWindowNotCreatedException : Exception
    {
        public DataWindowNotCreatedException(string message) : base(message) { }
    }
}
