// Stand-in for Syncfusion.DocIO.DLS.WTable: a bordered table, written as an OpenXML table by DocxWriter.
namespace Syncfusion.DocIO.DLS
{
    public class WTable : IWTable
    {
        private readonly WSection _section;
        private readonly List<WTableRow> _rows = new();

        internal WTable(WSection section)
        {
            _section = section;
        }

        /// <summary>
        /// This list is read-only here, unlike Syncfusion's WRowCollection, which also lets rows be
        /// added or removed.
        /// </summary>
        public IReadOnlyList<WTableRow> Rows => _rows;
        public WTableCell this[int row, int column] => _rows[row].Cells[column];

        public void ResetCells(int rows, int columns)
        {
            var setup = _section.PageSetup;
            var width = (setup.PageSize.Width - setup.Margins.Left - setup.Margins.Right) / columns;
            _rows.Clear();
            for (var i = 0; i < rows; i++)
            {
                _rows.Add(new WTableRow(columns, width));
            }
        }

        public void ApplyHorizontalMerge(int row, int startCell, int endCell)
        {
            var cells = _rows[row].Cells;
            cells[startCell].Span = endCell - startCell + 1;
            for (var i = startCell + 1; i <= endCell; i++)
            {
                cells[i].Span = 0;
            }
        }
    }
}
