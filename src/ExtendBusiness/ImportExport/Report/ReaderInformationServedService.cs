/*
 * Builds an Excel report of readers served per document type. Statistics for the application and
 * query are written into the first sheet of the served-readers template, and the workbook is
 * returned as a memory stream. The handler is opened, configured, filled by MapDataToSheet and
 * saved, in that order. Afterwards it is disposed and the virtual template path is deleted,
 * whatever the outcome.
 */
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.SLibrary.Business;
using GALREVAN.SLibrary.ExcelFlow.Business.Constants;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using Syncfusion.XlsIO;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Report
{
    public class ReaderInformationServedService : IReaderInformationServedService
    {
        private readonly ILibraryStatisticService _libraryStatisticService;
        public ReaderInformationServedService(ILibraryStatisticService libraryStatisticService)
        {
            _libraryStatisticService = libraryStatisticService;
        }

        public async Task<MemoryStream> GetFileExcel(Guid applicationId, ThongKeTinhHinhPhucVuQueryModel queryModel)
        {
            var filePath = Path.Combine(ExcelFlowConstants.FolderPath, "TemplateReaderInformationServed.xlsx");
            var virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, "Virtual_TemplateReaderInformationServed.xlsx");
            var dataList = await _libraryStatisticService.GetListThongKeTinhHinhPhucVu(applicationId, queryModel);

            ExcelFileHandler excelFileHandler = null;
            try
            {
                excelFileHandler = new ExcelFileHandler(filePath, FileMode.Open);
                excelFileHandler.DefaultConfigureExcel();
                MapDataToSheet(excelFileHandler, dataList.ToList());

                // Task.FromResult wraps a value that is already computed, so the await completes
                // at once and the save runs synchronously on this thread.
                return await Task.FromResult(excelFileHandler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Any error from opening, configuring, mapping or saving reaches the caller as an
                // ArgumentException with the original as inner exception. Errors from the
                // statistics call above are not wrapped.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                excelFileHandler?.Dispose();
                File.Delete(virtualFile);
            }
        }
        private void MapDataToSheet(ExcelFileHandler excelFileHandler, List<ThongKeTinhHinhPhucVuResponseModel> thongKeDocGiaList)
        {
            var worksheet = excelFileHandler.GetWorksheet(0);

            IStyle styleCenter = excelFileHandler.CreateStyleTableRowCenter();

            // Column A gets the document type and column B the reader count as text, starting at
            // row 2 below the header, so two items fill rows 2 and 3.
            for (int i = 0; i < thongKeDocGiaList.Count; i++)
            {
                worksheet.Range[$"A{i + 2}"].Text = thongKeDocGiaList[i].LoaiTaiLieu;
                worksheet.Range[$"B{i + 2}"].Text = thongKeDocGiaList[i].SoLuongDocGia.ToString();
            }
            // The style range ends at row Count + 1, the last row written; an empty list leaves the
            // header row as it is.
            if (thongKeDocGiaList.Count > 0)
                worksheet.Range[$"A2:B{thongKeDocGiaList.Count + 1}"].CellStyle = styleCenter;
        }
    }
}
