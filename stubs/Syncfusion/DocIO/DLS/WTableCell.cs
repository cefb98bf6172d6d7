// Stand-in for Syncfusion.DocIO.DLS.WTableCell: a table cell holding paragraphs, written as an OpenXML table cell by DocxWriter.
namespace Syncfusion.DocIO.DLS
{
    public class WTableCell : WTextBody
    {
        internal WTableCell(float width)
        {
            Width = width;
        }

        public CellFormat CellFormat { get; } = new CellFormat();

        /// <summary>Points.</summary>
        public float Width { get; set; }

        /// <summary>Cells this one spans (1 = itself); 0 for a cell merged into one on its left.</summary>
        internal int Span { get; set; } = 1;
    }
}
