// Stand-in for Syncfusion.XlsIO.IRange (implemented by XlsRange over ClosedXML cells).
using Syncfusion.Drawing;

namespace Syncfusion.XlsIO
{
    public interface IRange
    {
        /// <summary>The first cell's text ("" for numbers and dates); setting writes text to the range.</summary>
        string Text { get; set; }
        /// <summary>The first cell's number (NaN when it holds none); setting writes the number to the range.</summary>
        double Number { get; set; }
        /// <summary>True when no cell of the range holds a value.</summary>
        bool IsBlank { get; }
        /// <summary>Getting gives the range's own format; setting applies a style from IStyles.Add (or another range's format).</summary>
        IStyle CellStyle { get; set; }
        IRichTextString RichText { get; }
        IBorders Borders { get; }
        IRange[] Rows { get; }
        double RowHeight { set; }
        double ColumnWidth { get; set; }
        ExcelHAlign HorizontalAlignment { set; }
        ExcelVAlign VerticalAlignment { set; }
        /// <summary>The first cell's comment, or null.</summary>
        ICommentShape Comment { get; }

        /// <summary>Cells of the same worksheet, 1-based (not relative to this range).</summary>
        IRange this[int row, int column] { get; }
        IRange this[string name] { get; }
        IRange this[int row, int column, int lastRow, int lastColumn] { get; }

        void Merge();
        void AutofitRows();
        void BorderAround(ExcelLineStyle borderLine);
        void BorderAround(ExcelLineStyle borderLine, Color borderColor);
        void BorderInside(ExcelLineStyle borderLine, Color borderColor);
        /// <summary>A new (or the existing) comment on the first cell.</summary>
        ICommentShape AddComment();
    }
}
