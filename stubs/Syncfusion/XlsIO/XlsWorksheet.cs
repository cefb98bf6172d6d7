// Part of the Syncfusion stand-in: implements Syncfusion.XlsIO.IWorksheet, IPageSetup, IHPageBreaks and IPictures over a ClosedXML IXLWorksheet.
using ClosedXML.Excel;
using Syncfusion.XlsIO.Interfaces;

namespace Syncfusion.XlsIO
{
    internal sealed class XlsWorksheet : IWorksheet, IPageSetup, IHPageBreaks, IPictures
    {
        private readonly XlsWorkbook _workbook;

        internal IXLWorksheet XL { get; }

        internal XlsWorksheet(XlsWorkbook workbook, IXLWorksheet worksheet)
        {
            _workbook = workbook;
            XL = worksheet;
        }

        public IWorkbook Workbook => _workbook;
        public IPageSetup PageSetup => this;
        public IHPageBreaks HPageBreaks => this;
        public IPictures Pictures => this;

        /// <summary>The cells in use (values or formats); A1 on an empty sheet.</summary>
        public IRange UsedRange
        {
            get
            {
                var used = XL.RangeUsed(XLCellsUsedOptions.All);
                return used == null
                    ? Cells(1, 1, 1, 1)
                    : Cells(used.RangeAddress.FirstAddress.RowNumber, used.RangeAddress.FirstAddress.ColumnNumber,
                        used.RangeAddress.LastAddress.RowNumber, used.RangeAddress.LastAddress.ColumnNumber);
            }
        }

        public IRange Range => UsedRange;
        public IRange[] Rows => UsedRange.Rows;

        public IRange[] Columns
        {
            get
            {
                var used = (XlsRange)UsedRange;
                return Enumerable.Range(used.Column, used.LastColumn - used.Column + 1)
                    .Select(c => (IRange)Cells(used.Row, c, used.LastRow, c)).ToArray();
            }
        }

        public IRange this[int row, int column] => Cells(row, column, row, column);
        public IRange this[int row, int column, int lastRow, int lastColumn] => Cells(row, column, lastRow, lastColumn);

        /// <summary>The cells between two corners, in whichever order they are given.</summary>
        internal XlsRange Cells(int row, int column, int lastRow, int lastColumn) =>
            new XlsRange(this, Math.Min(row, lastRow), Math.Min(column, lastColumn),
                Math.Max(row, lastRow), Math.Max(column, lastColumn));

        /// <summary>"B3" or "A2:D9"; corners out of order are swapped.</summary>
        internal XlsRange Cells(string name)
        {
            var corners = name.Split(':');
            var first = XL.Cell(corners[0]).Address;
            var last = XL.Cell(corners[corners.Length - 1]).Address;
            return Cells(first.RowNumber, first.ColumnNumber, last.RowNumber, last.ColumnNumber);
        }

        public double LeftMargin { set => XL.PageSetup.Margins.Left = value; }
        public double RightMargin { set => XL.PageSetup.Margins.Right = value; }
        public double TopMargin { set => XL.PageSetup.Margins.Top = value; }
        public double BottomMargin { set => XL.PageSetup.Margins.Bottom = value; }
        public double HeaderMargin { set => XL.PageSetup.Margins.Header = value; }
        public double FooterMargin { set => XL.PageSetup.Margins.Footer = value; }
        public bool CenterHorizontally { set => XL.PageSetup.CenterHorizontally = value; }
        public bool CenterVertically { set => XL.PageSetup.CenterVertically = value; }

        public string PrintArea
        {
            set
            {
                XL.PageSetup.PrintAreas.Clear();
                XL.PageSetup.PrintAreas.Add(value);
            }
        }

        public int FitToPagesWide { set => XL.PageSetup.PagesWide = value; }
        public int FitToPagesTall { set => XL.PageSetup.PagesTall = value; }

        public ExcelPaperSize PaperSize
        {
            // Only PaperB5 is told apart here: every other ExcelPaperSize value becomes A4
            // transverse, whereas Syncfusion sets the paper size that was passed.
            set => XL.PageSetup.PaperSize = value == ExcelPaperSize.PaperB5 ? XLPaperSize.B5Paper : XLPaperSize.A4TransversePaper;
        }

        public ExcelPageOrientation Orientation
        {
            set => XL.PageSetup.PageOrientation = value == ExcelPageOrientation.Landscape
                ? XLPageOrientation.Landscape
                : XLPageOrientation.Portrait;
        }

        /// <summary>ClosedXML breaks after a row, so the break goes after the row above the location.</summary>
        public void Add(IRange location) => XL.PageSetup.AddHorizontalPageBreak(((XlsRange)location).Row - 1);

        /// <summary>
        /// Syncfusion adds a picture that refers to the given address. This stub instead embeds a
        /// copy of a local file, and it adds nothing at all when the address does not lead to an
        /// existing file.
        /// </summary>
        public void AddPictureAsLink(int topRow, int leftColumn, int bottomRow, int rightColumn, string url)
        {
            var path = Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.IsFile ? uri.LocalPath : url;
            if (!File.Exists(path))
            {
                return;
            }
            XL.AddPicture(path).MoveTo(XL.Cell(topRow, leftColumn), XL.Cell(bottomRow + 1, rightColumn + 1));
        }
    }
}
