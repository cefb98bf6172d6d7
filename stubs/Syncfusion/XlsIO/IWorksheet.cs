// Stand-in for Syncfusion.XlsIO.IWorksheet (implemented by XlsWorksheet over a ClosedXML IXLWorksheet).
using Syncfusion.XlsIO.Interfaces;

namespace Syncfusion.XlsIO
{
    public interface IWorksheet
    {
        /// <summary>The used range; its indexers address any cell of the sheet.</summary>
        IRange Range { get; }
        IRange UsedRange { get; }
        /// <summary>The rows of the used range.</summary>
        IRange[] Rows { get; }
        /// <summary>The columns of the used range.</summary>
        IRange[] Columns { get; }
        IPageSetup PageSetup { get; }
        IHPageBreaks HPageBreaks { get; }
        IPictures Pictures { get; }
        IWorkbook Workbook { get; }

        /// <summary>One cell, 1-based.</summary>
        IRange this[int row, int column] { get; }
        /// <summary>A block of cells, 1-based; ends before starts are swapped.</summary>
        IRange this[int row, int column, int lastRow, int lastColumn] { get; }
    }
}
