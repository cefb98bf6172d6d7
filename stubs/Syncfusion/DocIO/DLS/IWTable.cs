// Stand-in for Syncfusion.DocIO.DLS.IWTable (implemented by WTable, written as an OpenXML table).
namespace Syncfusion.DocIO.DLS
{
    public interface IWTable
    {
        IReadOnlyList<WTableRow> Rows { get; }
        WTableCell this[int row, int column] { get; }

        /// <summary>Makes the table rows × columns of empty cells sharing the page width.</summary>
        void ResetCells(int rows, int columns);

        /// <summary>Joins the cells startCell..endCell of a row into one.</summary>
        void ApplyHorizontalMerge(int row, int startCell, int endCell);
    }
}
