/*
 * Builds an Excel workbook listing borrowed-document orders. GetFileExcel first gathers every
 * order group matching the caller's query through GetBaseOrder, which pages through the order
 * service. It then opens the workbook template, writes one row per order from row 2 in
 * MapDataToSheet, and returns the saved workbook as a memory stream. A failure while loading
 * orders or while building the sheet reaches the caller as an ArgumentException that carries the
 * original exception.
 */
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.OrderService.Business;
using GALREVAN.OrderService.Entities.Interfaces;
using GALREVAN.SLibrary.ExcelFlow.Business.Constants;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SLibrary.ExtendBusiness;
using GALREVAN.SLibrary.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Report
{
    public class ReaderBorrowDocumentService : IReaderBorrowDocumentService
    {
        private readonly IOrderService _orderService;
        public ReaderBorrowDocumentService(IOrderService orderService)
        {
            _orderService = orderService;
        }

        /// <summary>
        /// Orders are loaded before the try block. If the query fails, the exception comes straight
        /// from GetBaseOrder and the finally block never runs.
        /// </summary>
        public async Task<MemoryStream> GetFileExcel(Guid applicationId, BaseOrderQueryModel model)
        {
            string templateFile = Path.Combine(ExcelFlowConstants.FolderPath, "TemplateReaderBorrowDocument.xlsx");
            string virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, "Virtual_TemplateReaderBorrowDocument.xlsx");
            var orderGroups = await GetBaseOrder(applicationId, model);
            ExcelFileHandler handler = null;
            try
            {
                handler = new ExcelFileHandler(templateFile, FileMode.Open);
                handler.DefaultConfigureExcel();

                MapDataToSheet(handler, orderGroups);

                // The stream is produced synchronously and Task.FromResult only wraps it. The
                // finally block disposes the handler after SaveMemoryStream has returned.
                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Rewrapping keeps the original message and keeps the original exception as the
                // inner one, so callers see an ArgumentException whatever failed.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                handler?.Dispose();
                File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// Pages through all order groups 1000 at a time, overwriting paging on the caller's model;
        /// a failing page fails the export.
        /// </summary>
        private async Task<List<IOrderGroup>> GetBaseOrder(Guid applicationId, BaseOrderQueryModel queryModel)
        {
            queryModel.PageSize = 1000;
            queryModel.CurrentPage = 1;
            var orderGroups = new List<IOrderGroup>();
            int totalPages = 1;

            for (int page = 1; page <= totalPages; page++)
            {
                try
                {
                    queryModel.CurrentPage = page;
                    var pagination = await _orderService.GetAllAsync(applicationId, queryModel);
                    if (pagination != null)
                    {
                        orderGroups.AddRange(pagination.Content);
                    }

                    // totalPages comes only from the first response, so later pages cannot change
                    // how many are read. For example, if the first page reports 3 pages, pages 2
                    // and 3 follow and the loop stops.
                    if (totalPages == 1)
                    {
                        totalPages = pagination.TotalPages;
                    }
                }
                catch (Exception ex)
                {
                    throw new ArgumentException(ex.Message, ex);
                }
            }

            return orderGroups;
        }

        /// <summary>
        /// Row 1 is left for the template's header, and order i goes to row i + 2, so the third
        /// order lands in row 4. Columns A, B, D and E are centred, and the customer name in C is
        /// left-aligned.
        /// </summary>
        private void MapDataToSheet(ExcelFileHandler handler, List<IOrderGroup> orderGroups)
        {
            var workSheet = handler.GetWorksheet(0);
            var styleOfRow = handler.CreateStyleTableRowCenter();
            var styleOfRowLeft = handler.CreateStyleTableRowLeft();
            var styleOfRowRight = handler.CreateStyleTableRowRight();
            for (int i = 0; i < orderGroups.Count; i++)
            {
                workSheet.Range[$"A{i + 2}"].Text = orderGroups[i].OrderNumber;
                workSheet.Range[$"A{i + 2}"].CellStyle = styleOfRow;
                // Column B takes the "SoThe" field from the order's metadata content through the
                // helper, not from a property of the order.
                workSheet.Range[$"B{i + 2}"].Text = ExcelHepler.GetFieldValueTexts(orderGroups[i].MetadataContentObjs, "SoThe");
                workSheet.Range[$"B{i + 2}"].CellStyle = styleOfRow;
                workSheet.Range[$"C{i + 2}"].Text = orderGroups[i].CustomerName;
                workSheet.Range[$"C{i + 2}"].CellStyle = styleOfRowLeft;
                workSheet.Range[$"D{i + 2}"].Text = ExcelHepler.FormatDate(orderGroups[i].CustomTermEndDate, "dd/MM/yyyy");
                workSheet.Range[$"D{i + 2}"].CellStyle = styleOfRow;
                workSheet.Range[$"E{i + 2}"].Text = ExcelHelper.ConvertOrderStatusEnumToString(orderGroups[i].StatusEnumObj);
                workSheet.Range[$"E{i + 2}"].CellStyle = styleOfRow;
            }
        }
    }
}
