/*
 * Builds an Excel workbook of order line items for an application from the most-borrowed template.
 * GetFileExcel fetches the items in one call and returns the bare template through GetFileTemplate
 * when there are none. Otherwise it fills a uniquely named copy of the template through
 * BuildWorkSheet, returns it as a memory stream, and deletes the copy.
 */
using GALREVAN.Framework.Common;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.OrderService.Business;
using GALREVAN.OrderService.Entities.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory
{
    public class MostBorrowedService : IMostBorrowedService
    {
        private readonly IOrderLineItemService _orderLineItemService;

        private string _folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile");

        public MostBorrowedService(IOrderLineItemService orderLineItemService)
        {
            _orderLineItemService = orderLineItemService;
        }

        public async Task<MemoryStream> GetFileExcel(Guid applicationId, OrderLineItemQueryModel queryModel)
        {
            string templateFile = Path.Combine(_folderPath, "TemplateMostBorrowedService.xlsx");
            string virtualFile = Path.Combine(_folderPath, $"Virtual_{Guid.NewGuid()}_TemplateMostBorrowedService.xlsx");

            var lineItems = await _orderLineItemService.GetAllAsync(applicationId, queryModel);

            // Either a null result or an empty Content falls back to the unfilled template rather
            // than producing an empty filled sheet.
            if (lineItems == null || !lineItems.Content.Any())
            {
                return await GetFileTemplate();
            }

            ExcelFileHandler? handler = null;

            try
            {
                // The working copy's name carries a new Guid, so a leftover or concurrent copy does
                // not make File.Copy throw.
                File.Copy(templateFile, virtualFile);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();

                var workSheet = handler.GetWorksheet(0);
                BuildWorkSheet(handler, workSheet, lineItems.Content.ToList());

                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Any failure, including a date in BuildWorkSheet that cannot be parsed, is
                // rethrown as an ArgumentException with the original as its inner exception.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                handler?.Dispose();
                // The copy is deleted after the handler is disposed, on success or failure.
                File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// Opens the template in place, without copying it, and returns it with only the default
        /// configuration applied.
        /// </summary>
        public async Task<MemoryStream> GetFileTemplate()
        {
            ExcelFileHandler? handler = null;
            try
            {
                string templateFile = Path.Combine(_folderPath, "TemplateMostBorrowedService.xlsx");
                handler = new ExcelFileHandler(templateFile, FileMode.Open);
                handler.DefaultConfigureExcel();


                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                handler?.Dispose();
            }
        }

        /// <summary>
        /// Item i goes to row i + 2, with its name in A and its date in B. Only these two columns
        /// get the centred style, and rows are autofitted once over the used range after all are
        /// written.
        /// </summary>
        private void BuildWorkSheet(
       ExcelFileHandler handler,
       Syncfusion.XlsIO.IWorksheet workSheet,
       List<ILineItem> lineItems)
        {
            var styleBorder = handler.CreateStyleTableRowCenter();
       
            for (int i = 0; i < lineItems.Count; i++)
            {
                for (int j = 1; j <= 2; j++)
                {
                    workSheet.Range[i + 2, j].CellStyle = styleBorder;
                }
                workSheet.Range[$"A{i + 2}"].Text = lineItems[i].ItemName;
                // The "NgayMuon" metadata value is read twice, once to test for empty and once to
                // parse. DateTime.Parse uses the current culture, so the stored text must match
                // it. An empty value leaves the cell blank.
                workSheet.Range[$"B{i + 2}"].Text = !string.IsNullOrEmpty(ExcelHepler.GetFieldValue(lineItems[i].MetadataContentObjs,"NgayMuon")) ? DateTime.Parse(ExcelHepler.GetFieldValue(lineItems[i].MetadataContentObjs, "NgayMuon")).ToString("dd/MM/yyyy") : "" ;
            }
            workSheet.UsedRange.AutofitRows();
        }
    }
}
