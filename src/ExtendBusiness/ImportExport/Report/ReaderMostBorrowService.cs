/*
 * Exports an Excel list of readers with their borrow-record counts. All statistics for the
 * application are loaded with no further filter, mapped onto the first sheet of the most-borrow
 * template, and returned as a memory stream. GetFileExcel owns the handler's lifetime and the
 * cleanup of the virtual file, while MapDataToSheet only writes cells and styles.
 */
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.SLibrary.Business;
using GALREVAN.SLibrary.ExcelFlow.Business.Constants;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using Syncfusion.XlsIO;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Report
{
    public class ReaderMostBorrowService : IReaderMostBorrowService
    {
        private readonly ILibraryStatisticService _libraryStatisticService;
        public ReaderMostBorrowService(ILibraryStatisticService libraryStatisticService)
        {
            _libraryStatisticService = libraryStatisticService;
        }

        public async Task<MemoryStream> GetFileExcel(Guid applicationId)
        {
            var filePath = Path.Combine(ExcelFlowConstants.FolderPath, "TemplateReaderMostBorrow.xlsx");
            var virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, "Virtual_TemplateReaderMostBorrow.xlsx");
            // Only the application id narrows the data here, and any failure in this call escapes
            // before the try block without being wrapped.
            var dataList = await _libraryStatisticService.GetListThongKeGhiMuon(applicationId);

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
                // The null check skips Dispose when the constructor itself threw, and the virtual
                // template path is deleted in every case.
                excelFileHandler?.Dispose();
                File.Delete(virtualFile);
            }
        }
        private void MapDataToSheet(ExcelFileHandler excelFileHandler, List<ThongKeGhiMuonResponseModel> thongKeDocGiaList)
        {
            var worksheet = excelFileHandler.GetWorksheet(0);

            IStyle styleCenter = excelFileHandler.CreateStyleTableRowCenter();

            // Rows follow the order returned by the service, with the reader name in A and the
            // count as text in B. Five items end at row 6.
            for (int i = 0; i < thongKeDocGiaList.Count; i++)
            {
                worksheet.Range[$"A{i + 2}"].Text = thongKeDocGiaList[i].TenDocGia;
                worksheet.Range[$"B{i + 2}"].Text = thongKeDocGiaList[i].SoLanGhiMuon.ToString();
            }
            // Row Count + 1 is the last data row; an empty list leaves the header row as it is.
            if (thongKeDocGiaList.Count > 0)
                worksheet.Range[$"A2:B{thongKeDocGiaList.Count + 1}"].CellStyle = styleCenter;
        }
    }
}
