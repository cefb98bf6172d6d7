/*
 * Builds the borrow-status Excel export. GetFileExcel fetches order line items for an application
 * and query; when there are none it returns the untouched template from GetFileTemplate. Otherwise
 * it copies the template to a scratch file, opens it with ExcelFileHandler, fills the first
 * worksheet through BuildWorkSheet and returns the workbook as a MemoryStream. Both public methods
 * rethrow any failure as ArgumentException with the original as inner exception, and the scratch
 * copy is removed in a finally block whether or not filling succeeds.
 */
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Business;
using GALREVAN.OrderService.Entities.Interfaces;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory
{
    public class BorrowStatusService : IBorrowStatusService
    {
        private readonly IOrderLineItemService _orderLineItemService;
        /// <summary>
        /// Folder named ExportFile under the application's base directory; it holds the template
        /// workbooks and the per-call scratch copies, so the process needs write access there.
        /// </summary>
        private string _folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile");
        public BorrowStatusService(IOrderLineItemService orderLineItemService)
        {
            _orderLineItemService = orderLineItemService;
        }

        /// <summary>
        /// The template is copied to a scratch file of this call's own so the template on disk is
        /// never written to; two calls at once each work on their own copy.
        /// </summary>
        public async Task<MemoryStream> GetFileExcel(Guid applicationId, OrderLineItemQueryModel queryModel)
        {
            //Get data trả về pagination
            string templateFile = Path.Combine(_folderPath, "TemplateBorrowStatus.xlsx");
            string virtualFile = Path.Combine(_folderPath, $"Virtual_{Guid.NewGuid()}_TemplateBorrowStatus.xlsx");
            // Only the items returned for the caller's queryModel go into the file; no further
            // pages are requested here.
            Pagination<GALREVAN.OrderService.Entities.Interfaces.ILineItem> lineItemSlipResponse = await _orderLineItemService.GetAllAsync(applicationId, queryModel);
            // A null response or one with no items yields the blank template rather than an error.
            if (lineItemSlipResponse == null || !lineItemSlipResponse.Content.Any())
            {
                return await GetFileTemplate();
            }

            ExcelFileHandler excelFileHandler = null;
            try
            {
                // The scratch file name carries a new Guid, so no leftover or concurrent copy
                // stands in the way of File.Copy.
                File.Copy(templateFile, virtualFile);
                excelFileHandler = new ExcelFileHandler(virtualFile, FileMode.Open);
                excelFileHandler.DefaultConfigureExcel();

                var workSheet = excelFileHandler.GetWorksheet(0);
                BuildWorkSheet(excelFileHandler, workSheet, lineItemSlipResponse.Content.ToList());

                // The sheet is built synchronously; Task.FromResult only wraps the finished stream
                // so the method keeps its async signature.
                return await Task.FromResult(excelFileHandler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Any failure, including a missing template, reaches the caller as
                // ArgumentException with the same message and the original as InnerException.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                excelFileHandler?.Dispose();
                // Runs after the handler is disposed; if File.Copy never ran, the path does not
                // exist and File.Delete does nothing.
                File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// Opens the template itself, not a copy, and returns it in memory; this is the result
        /// whenever there is no data to write.
        /// </summary>
        public async Task<MemoryStream> GetFileTemplate()
        {
            ExcelFileHandler excelFileHandler = null;
            try
            {
                string fileName = "TemplateBorrowStatus.xlsx";

                string fileTemplate = Path.Combine(_folderPath, fileName);
                excelFileHandler = new ExcelFileHandler(fileTemplate, FileMode.Open);
                excelFileHandler.DefaultConfigureExcel();
                return await Task.FromResult(excelFileHandler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                excelFileHandler?.Dispose();
            }
        }


        /// <summary>
        /// Writes one row per line item starting at row 2, leaving row 1 to the template's header;
        /// for item i = 0 the cells A2 through F2 get the style and values.
        /// </summary>
        private void BuildWorkSheet(ExcelFileHandler handler, IWorksheet workSheet, List<ILineItem> lineItems)
        {
            IStyle cellStyle = handler.CreateStyleTableRowCenter();
            for (int i = 0; i < lineItems.Count; i++)
            {
                // Columns 1 to 6 are A to F, the same cells filled below, so every written cell
                // shares one style object created once before the loop.
                for (int j = 1; j <= 6; j++)
                {
                    workSheet.Range[i + 2, j].CellStyle = cellStyle;
                }
                //Mã phiếu
                workSheet.Range[$"A{(i + 2)}"].Text = ExcelHepler.GetFieldValue(lineItems[i].MetadataContentObjs, "MaPhieu");
                //Số bản ghi/tài liệu
                workSheet.Range[$"B{(i + 2)}"].Text = lineItems[i].Quantity.ToString();
                //Tên người mượn
                workSheet.Range[$"C{(i + 2)}"].Text = lineItems[i].CustomerName != null? lineItems[i].CustomerName.ToString() :  string.Empty;
                //Ngày mượn
                string dateNgayMuon = ExcelHepler.GetFieldValue(lineItems[i].MetadataContentObjs, "NgayMuon");
                // The borrow date is expected with milliseconds and a trailing Z; a missing value
                // or one in any other layout leaves the cell empty instead of throwing, and a
                // parsed value is written as day/month/year.
                if (!string.IsNullOrEmpty(dateNgayMuon) && DateTime.TryParseExact(dateNgayMuon, "yyyy-MM-ddTHH:mm:ss.fffZ", null, DateTimeStyles.None, out DateTime ngayMuon))
                {

                    workSheet.Range[$"D{(i + 2)}"].Text = ngayMuon.ToString("dd/MM/yyyy");
                }
                else
                {
                    workSheet.Range[$"D{(i + 2)}"].Text = string.Empty;
                }
                //Ngày trả
                string dateNgayTraphieu = ExcelHepler.GetFieldValue(lineItems[i].MetadataContentObjs, "customTermEndDate");
                // The return date uses a different layout, month/day/year with a time, so the two
                // date columns are parsed separately though both are written as day/month/year.
                if (!string.IsNullOrEmpty(dateNgayTraphieu) && DateTime.TryParseExact(dateNgayTraphieu, "MM/dd/yyyy HH:mm:ss", null, DateTimeStyles.None, out DateTime ngayTra))
                {

                    workSheet.Range[$"E{(i + 2)}"].Text = ngayTra.ToString("dd/MM/yyyy");
                }
                else
                {
                    workSheet.Range[$"E{(i + 2)}"].Text = string.Empty;
                }
                //Trạng thái
                workSheet.Range[$"F{(i + 2)}"].Text = ExcelHelper.ConvertOrderStatusString(lineItems[i].OrderStatusObj);
            }
            // Row heights are refitted only after all values are written, so wrapped text in the
            // new rows is visible.
            workSheet.UsedRange.AutofitRows();
        }
    }
}
