/*
 * Builds an Excel workbook of per-item borrowing counts with archive type names, taken from the
 * library statistics service. GetFileExcel copies the template to a uniquely named working file,
 * fills its first sheet through BuildWorkSheet, and returns it as a memory stream, deleting the
 * copy afterwards. An empty result still returns the copy with no data rows, since there is no
 * template fallback here.
 */
using GALREVAN.Framework.Common;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.SLibrary.ExtendBusiness;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory
{
    public class MostReadBookByArchiveTypeService : IMostReadBookByArchiveTypeService
    {
        private readonly ILibraryStatisticService _libraryStatisticService;

        private string _folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile");

        public MostReadBookByArchiveTypeService(ILibraryStatisticService libraryStatisticService)
        {
            _libraryStatisticService = libraryStatisticService;
        }

        public async Task<MemoryStream> GetFileExcel(Guid applicationId, ThongKeSachMuonVaDocNhieuNhatQueryModel queryModel)
        {
            string templateFile = Path.Combine(_folderPath, "TemplateMostReadBookByArchiveType.xlsx");
            string virtualFile = Path.Combine(_folderPath, $"Virtual_{Guid.NewGuid()}_TemplateMostReadBookByArchiveType.xlsx");

            // This call sits outside the try block, so an error from the statistics service
            // reaches the caller unwrapped and no copy is made.
            var response = await _libraryStatisticService.GetListThongKeSachMuonVaDocNhieuNhat(applicationId, queryModel);

            ExcelFileHandler? handler = null;

            try
            {
                // The template is copied to a working name of this call's own, made with a new
                // Guid.
                File.Copy(templateFile, virtualFile);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();

                var workSheet = handler.GetWorksheet(0);
                BuildWorkSheet(handler, workSheet, response.ToList());

                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Failures from copying, building or saving are rethrown as an ArgumentException
                // with the same message and the original as its inner exception.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                handler?.Dispose();
                // The working copy is removed after the handler is disposed, on success or
                // failure.
                File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// Row i + 2 holds result i: item name and archive type left-aligned in A and B, and the
        /// borrowing count as centred text in C. Rows are autofitted once after all are written.
        /// </summary>
        private void BuildWorkSheet(
       ExcelFileHandler handler,
       Syncfusion.XlsIO.IWorksheet workSheet,
       List<ThongKeSachMuonVaDocNhieuNhatResponseModel> response)
        {
            var leftStyle = handler.CreateStyleTableRowLeft();
            var centerStyle = handler.CreateStyleTableRowCenter();

            for (int i = 0; i < response.Count; i++)
            {
                workSheet.Range[$"A{i + 2}"].Text = response[i].ItemName.ToString();
                workSheet.Range[$"A{i + 2}"].CellStyle = leftStyle;
                workSheet.Range[$"B{i + 2}"].Text = response[i].ArchiveTypeName.ToString();
                workSheet.Range[$"B{i + 2}"].CellStyle = leftStyle;
                workSheet.Range[$"C{i + 2}"].Text = response[i].NumberOfBorrowings.ToString();
                workSheet.Range[$"C{i + 2}"].CellStyle = centerStyle;
            }
            workSheet.UsedRange.AutofitRows();
        }
    }
}
