// Stand-in for Syncfusion.DocIO.DLS.WTableRow: a row of cells, written as an OpenXML table row by DocxWriter.
namespace Syncfusion.DocIO.DLS
{
    public class WTableRow
    {
        internal WTableRow(int columns, float cellWidth)
        {
            Cells = Enumerable.Range(0, columns).Select(_ => new WTableCell(cellWidth)).ToList();
        }

        internal List<WTableCell> Cells { get; }

        /// <summary>Least height in points (0 = as the content needs).</summary>
        public float Height { set => LeastHeight = value; }

        internal float LeastHeight { get; private set; }
    }
}
