// Part of the Syncfusion stand-in: implements Syncfusion.XlsIO.IWorkbook, IWorksheets and IStyles over a ClosedXML XLWorkbook.
using ClosedXML.Excel;
using Syncfusion.Licensing;

namespace Syncfusion.XlsIO
{
    internal sealed class XlsWorkbook : IWorkbook, IWorksheets, IStyles
    {
        internal XLWorkbook XL { get; }

        internal XlsWorkbook(XLWorkbook workbook)
        {
            XL = workbook;
        }

        public IWorksheets Worksheets => this;
        public IStyles Styles => this;

        public IWorksheet this[int index] => new XlsWorksheet(this, XL.Worksheet(index + 1));

        public IStyle Add(string name) => new XlsStyle(null);

        public IFont CreateFont() => new XlsFont(null);

        /// <summary>
        /// Saves with a last worksheet holding the unlicensed note. A workbook that already carries the note
        /// (one saved here and opened again) keeps it, moved to the end; otherwise the sheet is added for the
        /// save and taken out of the open workbook again.
        /// </summary>
        public void SaveAs(Stream stream)
        {
            var note = XL.Worksheets.FirstOrDefault(w =>
                w.Name.StartsWith(UnlicensedNote.SheetName) && w.Cell(1, 1).GetString() == UnlicensedNote.Text);
            var added = note == null;
            if (added)
            {
                var name = UnlicensedNote.SheetName;
                for (var i = 2; XL.Worksheets.Contains(name); i++)
                {
                    name = $"{UnlicensedNote.SheetName} {i}";
                }
                note = XL.Worksheets.Add(name);
                note.Cell(1, 1).Value = UnlicensedNote.Text;
            }
            note.Position = XL.Worksheets.Count;
            XL.SaveAs(stream);
            if (added)
            {
                note.Delete();
            }
        }

        public void Close() => XL.Dispose();
    }
}
