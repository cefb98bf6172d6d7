/*
 * Builds an Excel report of deposit and fine statistics. It fetches the records from the statistic
 * service, opens the template workbook, writes one record per row into the first worksheet
 * starting at row 2, and returns the workbook as a memory stream. Once the template step starts,
 * any exception is rethrown as an ArgumentException that keeps the original as its inner
 * exception. The handler is then disposed and the Virtual_ path is deleted.
 */
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.SLibrary.ExcelFlow.Business.Constants;
using GALREVAN.SLibrary.ExtendBusiness;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Report
{
    public class ReaderDepositOrFineService : IReaderDepositOrFineService
    {
        private readonly ILibraryStatisticService _libraryStatisticService;

        public ReaderDepositOrFineService(ILibraryStatisticService libraryStatisticService)
        {
            _libraryStatisticService = libraryStatisticService;
        }

        public async Task<MemoryStream> GetFileExcel(Guid applicationId, ThongKeTienCocPhatQueryModel queryModel)
        {
            var templateFile = Path.Combine(ExcelFlowConstants.FolderPath, "TemplateReaderDpositOrFine.xlsx");
            var virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, "Virtual_TemplateReaderDpositOrFine.xlsx");

            // The fetch happens before the try, so a failure here propagates unwrapped and skips
            // the cleanup in finally.
            var thongKeTienCocPhats = await _libraryStatisticService.GetListThongKeTienCocPhat(applicationId, queryModel);
            ExcelFileHandler excelHandler = null;
            try
            {
                excelHandler = new ExcelFileHandler(templateFile, FileMode.Open);
                excelHandler.DefaultConfigureExcel();

                MapDataToSheet(excelHandler, thongKeTienCocPhats.ToList());

                // The stream is produced before finally disposes the handler.
                return await Task.FromResult(excelHandler.SaveMemoryStream());
            }
            catch (Exception e)
            {
                throw new ArgumentException(e.Message, e);
            }
            finally
            {
                excelHandler?.Dispose();
                File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// Record i goes to sheet row i + 2, which leaves row 1 for the template's header, so three
        /// records fill rows 2 to 4. Column A holds the date as yyyy-MM-dd, and C and D hold
        /// amounts in N0 format, with group separators and no decimals.
        /// </summary>
        private void MapDataToSheet(ExcelFileHandler handler, List<ThongKeTienCocPhatResponseModel> thongKeTienCocList)
        {
            var worksheet = handler.GetWorksheet(0);
            IStyle styleTableRow = handler.CreateStyleTableRowCenter();
            for (int i = 0; i < thongKeTienCocList.Count; i++)
            {
                worksheet.Range[$"A{i + 2}"].Text = thongKeTienCocList[i].NgayMuon.ToString("yyyy-MM-dd");
                worksheet.Range[$"B{i + 2}"].Text = thongKeTienCocList[i].TenDocGia;
                worksheet.Range[$"C{i + 2}"].Text = thongKeTienCocList[i]?.TienCoc.ToString("N0");
                worksheet.Range[$"D{i + 2}"].Text = thongKeTienCocList[i]?.TienPhat.ToString("N0");
            }
            // With no records the range would be A2:D1, so styling is skipped.
            if (thongKeTienCocList.Count > 0)
            {
                // One style covers the whole filled block; for three records that is A2:D4.
                worksheet.Range[$"A2:D{thongKeTienCocList.Count + 1}"].CellStyle = styleTableRow;
            }
        }
    }
}
