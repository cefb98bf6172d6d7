/*
 * Exports an Excel list of readers with no circulation, showing the card number and reader name of
 * each, from the statistics loaded for an application. GetFileExcel opens the not-circulate
 * template, configures it, has MapDataToSheet fill the first sheet, and saves it to a memory
 * stream. In every case it then disposes the handler and deletes the virtual template path.
 */
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.SLibrary.Business;
using GALREVAN.SLibrary.ExcelFlow.Business.Constants;
using GALREVAN.SLibrary.ExtendBusiness;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using Syncfusion.XlsIO;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Report
{
    public class ReaderNotCirculateService : IReaderNotCirculateService
    {
        private readonly ILibraryStatisticService _libraryStatisticService;
        public ReaderNotCirculateService(ILibraryStatisticService libraryStatisticService)
        {
            _libraryStatisticService = libraryStatisticService;
        }
        public async Task<MemoryStream> GetFileExcel(Guid applicationId)
        {
            var filePath = Path.Combine(ExcelFlowConstants.FolderPath, "TemplateReaderNotCirculate.xlsx");
            var virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, "Virtual_TemplateReaderNotCirculate.xlsx");
            var dataList = await _libraryStatisticService.GetListThongKeBanDocKhongLuuThong(applicationId);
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
                // Errors from the template handling are rethrown as ArgumentException, keeping the
                // message and the inner exception.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                excelFileHandler?.Dispose();
                File.Delete(virtualFile);
            }
        }
        private void MapDataToSheet(ExcelFileHandler excelFileHandler, List<ThongKeBanDocKhongLuuThongResponseModel> thongKeDocGiaList)
        {
            var worksheet = excelFileHandler.GetWorksheet(0);

            IStyle styleCenter = excelFileHandler.CreateStyleTableRowCenter();
            // For a null or empty list, A2 is set to an empty string and the method returns, so no
            // data rows are written and no style is applied.
            if (thongKeDocGiaList == null || thongKeDocGiaList.Count == 0)
            {
                worksheet.Range["A2"].Text = "";
                return;
            }
            for (int i = 0; i < thongKeDocGiaList.Count; i++)
            {
                worksheet.Range[$"A{i + 2}"].Text = thongKeDocGiaList[i].SoThe;
                worksheet.Range[$"B{i + 2}"].Text = thongKeDocGiaList[i].TenDocGia;
            }
            // This is reached only with at least one item, so the range always ends at or below
            // row 2; four items give A2:B5.
            worksheet.Range[$"A2:B{thongKeDocGiaList.Count + 1}"].CellStyle = styleCenter;
        }
    }
}
