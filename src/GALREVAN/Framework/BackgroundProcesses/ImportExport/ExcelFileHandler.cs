using Microsoft.AspNetCore.Http;
using Syncfusion.XlsIO;

namespace GALREVAN.Framework.BackgroundProcesses.ImportExport
{
    /// <summary>
    /// Handler dùng để xử lí file excel (.xlsx)
    /// </summary>
    public class ExcelFileHandler : IDisposable
    {
        private ExcelEngine ExcelEngine { get; set; }
        private IWorkbook Workbook { get; set; }
        private FileStream FileStream { get; set; }

        /// <summary>
        /// Copies the upload into a new file at path; the workbook is loaded by DefaultConfigureExcel.
        /// </summary>
        public ExcelFileHandler(string path, IFormFile source)
        {
            FileStream = new FileStream(path, FileMode.Create);
            ExcelEngine = new ExcelEngine();
            source.CopyTo(FileStream);
        }

        /// <summary>
        /// Opens the file at path; the workbook is loaded by DefaultConfigureExcel.
        /// </summary>
        public ExcelFileHandler(string fileVirtualPath, FileMode fileMode = FileMode.Open)
        {
            FileStream = new FileStream(fileVirtualPath, fileMode);
            ExcelEngine = new ExcelEngine();
        }

        /// <summary>
        /// Loads the workbook from the file; called right after the constructor.
        /// </summary>
        public void DefaultConfigureExcel()
        {
            // The copy in the constructor leaves the position at the end.
            FileStream.Position = 0;
            Workbook = ExcelEngine.Excel.Workbooks.Open(FileStream);
        }

        public IWorksheet GetWorksheet(int index = 0)
        {
            return Workbook.Worksheets[index];
        }

        /// <summary>
        /// The workbook as .xlsx bytes, positioned at 0; the opened file is left unchanged.
        /// </summary>
        public MemoryStream SaveMemoryStream()
        {
            var stream = new MemoryStream();
            Workbook.SaveAs(stream);
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Bordered table-cell style, centred.
        /// </summary>
        public IStyle CreateStyleTableRowCenter()
        {
            return CreateStyleTableRow(ExcelHAlign.HAlignCenter);
        }

        /// <summary>
        /// Bordered table-cell style, left-aligned.
        /// </summary>
        public IStyle CreateStyleTableRowLeft()
        {
            return CreateStyleTableRow(ExcelHAlign.HAlignLeft);
        }

        /// <summary>
        /// Bordered table-cell style, right-aligned.
        /// </summary>
        public IStyle CreateStyleTableRowRight()
        {
            return CreateStyleTableRow(ExcelHAlign.HAlignRight);
        }

        /// <summary>
        /// A new named style (names must be unique in a workbook) with thin borders on all four edges,
        /// vertically centred, wrapping text.
        /// </summary>
        private IStyle CreateStyleTableRow(ExcelHAlign horizontalAlignment)
        {
            var style = Workbook.Styles.Add("TableRow" + Guid.NewGuid().ToString("N"));
            style.HorizontalAlignment = horizontalAlignment;
            style.VerticalAlignment = ExcelVAlign.VAlignCenter;
            style.WrapText = true;
            style.Borders[ExcelBordersIndex.EdgeTop].LineStyle = ExcelLineStyle.Thin;
            style.Borders[ExcelBordersIndex.EdgeBottom].LineStyle = ExcelLineStyle.Thin;
            style.Borders[ExcelBordersIndex.EdgeLeft].LineStyle = ExcelLineStyle.Thin;
            style.Borders[ExcelBordersIndex.EdgeRight].LineStyle = ExcelLineStyle.Thin;
            return style;
        }

        /// <summary>
        /// Closes the workbook and the engine before the file, so the file can be deleted afterwards.
        /// </summary>
        public void Dispose()
        {
            Workbook?.Close();
            ExcelEngine?.Dispose();
            FileStream?.Dispose();
        }
    }
}
