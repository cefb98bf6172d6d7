/*
 * Builds the document quantity report as an in-memory Excel stream from the counts returned by
 * GetListThongKeTaiLieu. It copies TemplateReportDocumentQuantity.xlsx to a Guid-named file in the
 * ExportFile folder, fills one row per item from row 2 of the first worksheet, and returns the
 * saved stream. The copy is disposed and deleted in finally. Any failure inside the try is
 * rethrown as ArgumentException with the original as InnerException.
 */
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.SLibrary.ExtendBusiness;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using Syncfusion.XlsIO;

namespace GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory
{
    public class DocumentQuantityService : IDocumentQuantityService
    {
        private readonly ILibraryStatisticService _libraryStatisticService;
        private string _folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile");

        public DocumentQuantityService(
           ILibraryStatisticService libraryStatisticService
          )
        {
            _libraryStatisticService = libraryStatisticService;
        }

        public async Task<MemoryStream> GetFileExcel(Guid applicationId, ThongKeTaiLieuQueryModel queryModel)
        {
            string templateFile = Path.Combine(_folderPath, "TemplateReportDocumentQuantity.xlsx");
            string virtualFile = Path.Combine(_folderPath, $"Virtual_{Guid.NewGuid()}_TemplateReportDocumentQuantity.xlsx");

            // Fetched before the try, so a failure here is not rewrapped. An empty list still
            // yields the template copy with no data rows.
            var documents = await _libraryStatisticService.GetListThongKeTaiLieu(applicationId, queryModel);

            ExcelFileHandler? handler = null;
            try
            {
                File.Copy(templateFile, virtualFile);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();

                var workSheet = handler.GetWorksheet(0);

                BuildWorkSheet(handler, workSheet, documents.ToList());
                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                // Disposing first releases the copy before File.Delete, which doesn't throw if
                // File.Copy never created the file.
                handler?.Dispose();
                File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// Format names go left-aligned and upper-cased in A, counts centered in B.
        /// </summary>
        private void BuildWorkSheet(ExcelFileHandler handler, IWorksheet workSheet, List<ThongKeTaiLieuResponseModel> response)
        {
            var centerStyle = handler.CreateStyleTableRowCenter();
            var leftStyle = handler.CreateStyleTableRowLeft();
            for (int i = 0; i < response.Count; i++)
            {
                workSheet.Range[$"A{i + 2}"].Text = response[i].LoaiHinhTaiLieu != null ? response[i].LoaiHinhTaiLieu.ToString().ToUpper() : string.Empty;
                workSheet.Range[$"A{i + 2}"].CellStyle = leftStyle;
                
                // Upper-casing leaves digits unchanged, and a null count leaves B empty.
                workSheet.Range[$"B{i + 2}"].Text = response[i].SoLuongTaiLieu != null ? response[i].SoLuongTaiLieu.ToString().ToUpper() : string.Empty;
                workSheet.Range[$"B{i + 2}"].CellStyle = centerStyle;
            }
            workSheet.UsedRange.AutofitRows();
        }
    }
}
