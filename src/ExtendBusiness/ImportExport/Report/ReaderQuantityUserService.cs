/*
 * Exports an Excel report of how many readers were issued cards per handover period, using
 * statistics filtered by application and query. The quantity-user template is opened and
 * configured, and MapDataToSheet writes one row per period into the first sheet. The result is
 * saved to a memory stream, and afterwards the handler is disposed and the virtual template path
 * deleted, even on failure.
 */
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.SLibrary.Business;
using GALREVAN.SLibrary.ExcelFlow.Business.Constants;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using Syncfusion.XlsIO;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Report
{
    public class ReaderQuantityUserService : IReaderQuantityUserService
    {
        private readonly ILibraryStatisticService _libraryStatisticService;
        public ReaderQuantityUserService(ILibraryStatisticService libraryStatisticService)
        {
            _libraryStatisticService = libraryStatisticService;
        }

        public async Task<MemoryStream> GetFileExcel(Guid applicationId, ThongKeSoLuongDocGiaCapTheQueryModel queryModel)
        {
            var filePath = Path.Combine(ExcelFlowConstants.FolderPath, "TemplateReaderQuantityUser.xlsx");
            var virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, "Virtual_TemplateReaderQuantityUser.xlsx");
            // The query model passes straight to the statistics service. This call sits outside
            // the try block, so its exceptions are not converted to ArgumentException.
            var dataList = await _libraryStatisticService.GetListThongKeSoLuongDocGiaCapThe(applicationId, queryModel);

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
                excelFileHandler?.Dispose();
                File.Delete(virtualFile);
            }
        }
        private void MapDataToSheet(ExcelFileHandler excelFileHandler, List<ThongKeSoLuongDocGiaCapTheResponseModel> thongKeDocGiaList)
        {
            var worksheet = excelFileHandler.GetWorksheet(0);

            IStyle styleCenter = excelFileHandler.CreateStyleTableRowCenter();

            for (int i = 0; i < thongKeDocGiaList.Count; i++)
            {
                // The period date is written as text in yyyy-MM-dd form and the count goes in
                // column B. Row i + 2 keeps row 1 for the header, so two periods fill rows 2 and
                // 3.
                worksheet.Range[$"A{i + 2}"].Text = thongKeDocGiaList[i].KyGiaoNhan.ToString("yyyy-MM-dd");
                worksheet.Range[$"B{i + 2}"].Text = thongKeDocGiaList[i].SoDocGia.ToString();
            }
            // The style covers columns A to D even though only A and B are filled; an empty list
            // leaves the header row as it is.
            if (thongKeDocGiaList.Count > 0)
                worksheet.Range[$"A2:D{thongKeDocGiaList.Count + 1}"].CellStyle = styleCenter;
        }
    }
}
