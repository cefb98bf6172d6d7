/*
 * Builds an Excel report of document usage per reader. It loads the statistic rows for an
 * application and query, opens the usage template, writes one row per record below the header, and
 * returns the workbook as a memory stream. GetFileExcel drives the flow and MapDataToSheet fills
 * the first worksheet. The handler is configured before mapping and saved after it.
 */
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.SLibrary.Business;
using GALREVAN.SLibrary.ExcelFlow.Business.Constants;
using GALREVAN.SLibrary.ExtendBusiness;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using Syncfusion.XlsIO;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Report
{
    public class ReaderDocumentUsageService : IReaderDocumentUsageService
    {
        private readonly ILibraryStatisticService _libraryStatisticService;
        public ReaderDocumentUsageService(ILibraryStatisticService libraryStatisticService)
        {
            _libraryStatisticService = libraryStatisticService;
        }
        /// <summary>
        /// The data is fetched before the try block, so a failure there reaches the caller
        /// unchanged. Any failure while opening, filling or saving is rethrown as an
        /// ArgumentException that keeps the original message and inner exception.
        /// </summary>
        public async Task<MemoryStream> GetFileExcel(Guid applicationId, ThongKeSuDungTaiLieuQueryModel queryModel)
        {
            var filePath = Path.Combine(ExcelFlowConstants.FolderPath, "TemplateReaderDocumentUsage.xlsx");
            var virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, "Virtual_TemplateReaderDocumentUsage.xlsx");
            var dataList = await _libraryStatisticService.GetListThongKeSuDungTaiLieu(applicationId, queryModel);
            ExcelFileHandler excelFileHandler = null;
            try
            {
                excelFileHandler = new ExcelFileHandler(filePath, FileMode.Open);
                excelFileHandler.DefaultConfigureExcel();
                MapDataToSheet(excelFileHandler, dataList.ToList());

                return await Task.FromResult(excelFileHandler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                // This runs on success and on failure. It releases the handler and deletes the
                // virtual copy path, and File.Delete does nothing if that file does not exist.
                excelFileHandler?.Dispose();
                File.Delete(virtualFile);
            }
        }
        private void MapDataToSheet(ExcelFileHandler excelFileHandler, List<ThongKeSuDungTaiLieuResponseModel> thongKeDocGiaList)
        {
            var worksheet = excelFileHandler.GetWorksheet(0);

            IStyle styleCenter = excelFileHandler.CreateStyleTableRowCenter();

            // Item i goes to row i + 2 because row 1 holds the template header, so three items
            // fill rows 2 to 4.
            for (int i = 0; i < thongKeDocGiaList.Count; i++)
            {
                worksheet.Range[$"A{i + 2}"].Text = thongKeDocGiaList[i].DocGia;
                worksheet.Range[$"B{i + 2}"].Text = thongKeDocGiaList[i].LoaiTaiLieu;
                worksheet.Range[$"C{i + 2}"].Text = thongKeDocGiaList[i].NgayMuon.ToString("yyyy-MM-dd");
                worksheet.Range[$"D{i + 2}"].Text = thongKeDocGiaList[i].SoLuongTaiLieu.ToString();
            }
            // Only written rows get the centred style; an empty list leaves the header row as it is.
            if (thongKeDocGiaList.Count > 0)
                worksheet.Range[$"A2:D{thongKeDocGiaList.Count + 1}"].CellStyle = styleCenter;
        }
    }
}
