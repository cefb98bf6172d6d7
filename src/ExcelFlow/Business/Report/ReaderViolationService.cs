/*
 * Produces an Excel report of reader violation payments. It gathers every page of payments from
 * the order payment repository, writes them into the first sheet of the violation template from
 * row 2, and returns the workbook as a memory stream. Exceptions from each page fetch and from
 * filling the template are rethrown as ArgumentException with the original kept as the inner
 * exception. Once the template step begins, finally disposes the handler and deletes the Virtual_
 * path.
 */
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.OrderService.Business;
using GALREVAN.OrderService.Entities;
using GALREVAN.SLibrary.ExcelFlow.Business.Constants;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Report
{
    public class ReaderViolationService : IReaderViolationService
    {
        private readonly IOrderPaymentRepository _orderPaymentRepository;

        public ReaderViolationService(IOrderPaymentRepository orderPaymentRepository)
        {
            _orderPaymentRepository = orderPaymentRepository;
        }

        public async Task<MemoryStream> GetFileExcel(Guid applicationId
            , OrderPaymentQueryModel model)
        {
            var templateFile = Path.Combine(ExcelFlowConstants.FolderPath, "TemplateReaderViolation.xlsx");
            var virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, "Virtual_TemplateReaderViolation.xlsx");

            // Payments are loaded before the try, and GetPayments overwrites the PageSize and
            // CurrentPage of the model the caller passed in.
            var payments = await GetPayments(applicationId, model);
            ExcelFileHandler excelHandler = null;
            try
            {
                excelHandler = new ExcelFileHandler(templateFile, FileMode.Open);
                excelHandler.DefaultConfigureExcel();

                MapDataToSheet(excelHandler, payments);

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
        /// Rows start at 2, as in the header layout. Columns A and C come from the metadata fields
        /// "NgayMuon" and "SoThe" via ExcelHepler.GetFieldValue. Null invoice numbers and customer
        /// names become empty strings, and column E holds the amount in N0 format.
        /// </summary>
        private void MapDataToSheet(ExcelFileHandler handler
            , List<BaseOrderFormPaymentEntity> paymentEntities)
        {
            var worksheet = handler.GetWorksheet(0);
            IStyle styleTableRow = handler.CreateStyleTableRowCenter();
            for (int i = 0; i < paymentEntities.Count; i++)
            {
                worksheet.Range[$"A{i + 2}"].Text = ExcelHepler.GetFieldValue(paymentEntities[i].MetadataContentObjs, "NgayMuon");
                worksheet.Range[$"B{i + 2}"].Text = paymentEntities[i].InvoiceNumber ?? "";
                worksheet.Range[$"C{i + 2}"].Text = ExcelHepler.GetFieldValue(paymentEntities[i].MetadataContentObjs, "SoThe");
                worksheet.Range[$"D{i + 2}"].Text = paymentEntities[i].CustomerName ?? "";
                worksheet.Range[$"E{i + 2}"].Text = paymentEntities[i]?.Amount.ToString("N0") ?? "";
            }
            // With no payments the range would be A2:E1, so styling is skipped.
            if (paymentEntities.Count > 0)
            {
                worksheet.Range[$"A2:E{paymentEntities.Count + 1}"].CellStyle = styleTableRow;
            }
        }

        /// <summary>
        /// Pages through the repository 1000 records at a time. totalPages starts at 1 so the first
        /// request always runs, and the loop bound is re-read on each pass once the response sets
        /// it. If the first page reports TotalPages = 3, pages 1, 2 and 3 are fetched, giving up to
        /// 3000 records.
        /// </summary>
        private async Task<List<BaseOrderFormPaymentEntity>> GetPayments(Guid applicationId
            , OrderPaymentQueryModel model)
        {
            model.PageSize = 1000;
            model.CurrentPage = 1;
            List<BaseOrderFormPaymentEntity> baseOrderFormPayments = new();
            var totalPages = 1;
            for (int i = 1; i <= totalPages; i++)
            {
                model.CurrentPage = i;
                try
                {
                    var result = await _orderPaymentRepository.GetAllAsync(applicationId, model);
                    // A null result adds nothing to the list.
                    if (result != null) { baseOrderFormPayments.AddRange(result.Content); }
                    // The total is taken only while it is still 1, so in effect it comes from the
                    // first page's response.
                    if (totalPages == 1) { totalPages = result.TotalPages; }
                }
                catch (Exception e) { throw new ArgumentException(e.Message, e); }
            }
            return baseOrderFormPayments;
        }
    }
}
