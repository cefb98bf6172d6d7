// Part of the Syncfusion stand-in: implements Syncfusion.XlsIO.IRange and IRichTextString over a block of ClosedXML cells.
using ClosedXML.Excel;
using Syncfusion.Drawing;

namespace Syncfusion.XlsIO
{
    internal sealed class XlsRange : IRange, IRichTextString
    {
        private readonly XlsWorksheet _sheet;

        internal int Row { get; }
        internal int Column { get; }
        internal int LastRow { get; }
        internal int LastColumn { get; }

        internal XlsRange(XlsWorksheet sheet, int row, int column, int lastRow, int lastColumn)
        {
            _sheet = sheet;
            Row = row;
            Column = column;
            LastRow = lastRow;
            LastColumn = lastColumn;
        }

        internal IXLRange XL => _sheet.XL.Range(Row, Column, LastRow, LastColumn);
        private IXLCell FirstCell => _sheet.XL.Cell(Row, Column);

        /// <summary>The cells that hold values: all but the hidden cells of merged areas.</summary>
        private IEnumerable<IXLCell> ValueCells =>
            XL.Cells().Where(c => !c.IsMerged() || c.Address.Equals(c.MergedRange().FirstCell().Address));

        public string Text
        {
            get
            {
                var value = FirstCell.Value;
                return value.IsText ? value.GetText() : "";
            }
            set
            {
                foreach (var cell in ValueCells)
                {
                    if (value == null)
                    {
                        cell.Value = Blank.Value;
                    }
                    else
                    {
                        cell.Value = value;
                    }
                }
            }
        }

        public double Number
        {
            get
            {
                var value = FirstCell.Value;
                if (value.IsNumber) return value.GetNumber();
                if (value.IsDateTime) return value.GetDateTime().ToOADate();
                if (value.IsTimeSpan) return value.GetTimeSpan().TotalDays;
                return double.NaN;
            }
            set
            {
                foreach (var cell in ValueCells)
                {
                    cell.Value = value;
                }
            }
        }

        public bool IsBlank => XL.CellsUsed(XLCellsUsedOptions.Contents).All(c => c.GetString().Length == 0);

        public IStyle CellStyle
        {
            get => new XlsStyle(this);
            set => ((XlsStyle)value).ApplyTo(this);
        }

        public IRichTextString RichText => this;
        public IBorders Borders => new XlsStyle(this).Borders;

        public IRange[] Rows => Enumerable.Range(Row, LastRow - Row + 1)
            .Select(r => (IRange)new XlsRange(_sheet, r, Column, r, LastColumn)).ToArray();

        /// <summary>
        /// RowHeight and the two alignments are write-only in this stub; XlsIO's can also be read.
        /// </summary>
        public double RowHeight
        {
            set => _sheet.XL.Rows(Row, LastRow).Height = value;
        }

        public double ColumnWidth
        {
            get => _sheet.XL.Column(Column).Width;
            set => _sheet.XL.Columns(Column, LastColumn).Width = value;
        }

        public ExcelHAlign HorizontalAlignment { set => CellStyle.HorizontalAlignment = value; }
        public ExcelVAlign VerticalAlignment { set => CellStyle.VerticalAlignment = value; }

        public ICommentShape Comment => FirstCell.HasComment ? new XlsComment(FirstCell.GetComment()) : null;

        public IRange this[int row, int column] => _sheet[row, column];
        public IRange this[string name] => _sheet.Cells(name);
        public IRange this[int row, int column, int lastRow, int lastColumn] => _sheet[row, column, lastRow, lastColumn];

        /// <summary>Merges the cells; a single cell is left as it is.</summary>
        public void Merge()
        {
            if (Row != LastRow || Column != LastColumn)
            {
                XL.Merge();
            }
        }

        public void AutofitRows() => _sheet.XL.Rows(Row, LastRow).AdjustToContents();

        public void BorderAround(ExcelLineStyle borderLine)
        {
            XL.Style.Border.OutsideBorder = XlsStyle.ToXL(borderLine);
        }

        public void BorderAround(ExcelLineStyle borderLine, Color borderColor)
        {
            BorderAround(borderLine);
            XL.Style.Border.OutsideBorderColor = XlsStyle.ToXL(borderColor);
        }

        public void BorderInside(ExcelLineStyle borderLine, Color borderColor)
        {
            XL.Style.Border.InsideBorder = XlsStyle.ToXL(borderLine);
            XL.Style.Border.InsideBorderColor = XlsStyle.ToXL(borderColor);
        }

        public ICommentShape AddComment() =>
            new XlsComment(FirstCell.HasComment ? FirstCell.GetComment() : FirstCell.CreateComment());

        public void SetFont(int startIndex, int endIndex, IFont font) =>
            ((XlsFont)font).ApplyTo(FirstCell.GetRichText().Substring(startIndex, endIndex - startIndex + 1));

        /// <summary>The style of the first cell, copied whole when this range's format is assigned to another.</summary>
        internal IXLStyle FirstCellStyle => FirstCell.Style;
    }
}
