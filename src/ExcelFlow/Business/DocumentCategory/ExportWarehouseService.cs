/*
 * Builds an Excel workbook listing the stock vouchers of one voucher type for an application.
 * GetFileExcel reads every page of vouchers from the inventory service and narrows them by the
 * optional from and to dates. It then copies the matching template to a uniquely named working
 * file, fills its first sheet through BuildWorkSheet, and returns the workbook as a memory stream
 * before the copy is deleted. When the first page comes back empty, GetFileTemplate returns the
 * import template with no rows filled.
 */
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.SLibrary.ExcelFlow.Business.Model;
using GALREVAN.SWarehouse.Business.Models.StockInventory;
using GALREVAN.SWarehouse.Business.Stock.StockInventory;
using GALREVAN.SWarehouse.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory
{
    public class ExportWarehouseService : IExportWarehouseService
    {
        private readonly IStockInventoryService _stockInventoryService;

        /// <summary>
        /// Templates and the per-call working copies both live in this folder under the
        /// application's base directory, so the process needs write access to it.
        /// </summary>
        private string _folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile");

        public ExportWarehouseService(IStockInventoryService stockInventoryService)
        {
            _stockInventoryService = stockInventoryService;
        }

        public async Task<MemoryStream> GetFileExcel(Guid applicationId, StockQueryModel queryModel)
        {
            string templateFile = "";
            string virtualFile = "";
            // The voucher type picks the template. "stock-import" and "stock-export" each have
            // their own, and the comparison is exact and case-sensitive.
            if (queryModel.VoucherType.Equals("stock-import"))
            {
                templateFile = Path.Combine(_folderPath, "TemplateImportStock.xlsx");
                virtualFile = Path.Combine(_folderPath, $"Virtual_{Guid.NewGuid()}_TemplateBorrowStatus.xlsx");
            }

            if (queryModel.VoucherType.Equals("stock-export"))
            {
                templateFile = Path.Combine(_folderPath, "TemplateExportStock.xlsx");
                virtualFile = Path.Combine(_folderPath, $"Virtual_{Guid.NewGuid()}_TemplateBorrowStatus.xlsx");
            }


            // Vouchers of the type are fetched 999 a page, and every page is read, so the date
            // filters below apply to all of them.
            var stockQuery = new StockInventoryQueryModel
            {
                CurrentPage = 1,
                PageSize = 999,
                VoucherType = queryModel.VoucherType
            };
            var responses = await _stockInventoryService.GetFilterAsync(applicationId, stockQuery);
            var list = responses.Content.ToList();
            // Page 1 reports TotalPages, so the loop fetches only pages 2 onward. With TotalPages
            // of 3 it makes two more calls, and with 1 or 0 it makes none.
            for (stockQuery.CurrentPage = 2; stockQuery.CurrentPage <= responses.TotalPages; stockQuery.CurrentPage++)
            {
                list.AddRange((await _stockInventoryService.GetFilterAsync(applicationId, stockQuery)).Content);
            }
            // The bounds are widened to whole days and written back into queryModel, so the
            // caller's object changes too. A From of 15:30 becomes 00:00:00 that day, and a To of
            // 09:00 becomes 23:59:59, keeping that evening's vouchers. A voucher with no date
            // fails either comparison and is dropped.
            if(queryModel.VoucherDateFrom.HasValue == true)
            {
                queryModel.VoucherDateFrom = new DateTime(queryModel.VoucherDateFrom.Value.Year, queryModel.VoucherDateFrom.Value.Month, queryModel.VoucherDateFrom.Value.Day, 0, 0, 0);
                list = list.Where(x => x.VoucherDate >= queryModel.VoucherDateFrom).ToList();
            }
            if (queryModel.VoucherDateTo.HasValue == true)
            {
                queryModel.VoucherDateTo = new DateTime(queryModel.VoucherDateTo.Value.Year, queryModel.VoucherDateTo.Value.Month, queryModel.VoucherDateTo.Value.Day, 23,59,59);
                list = list.Where(x => x.VoucherDate <= queryModel.VoucherDateTo).ToList();
            }
            // The empty check looks at the first page returned by the service. A non-empty page
            // yields a filled workbook even when the date filters left no rows.
            if (responses == null || !responses.Content.Any())
            {
                return await GetFileTemplate();
            }

            ExcelFileHandler? handler = null;

            try
            {
                // The template is copied so it is never written to; the copy's name carries a new
                // Guid, so two exports running at once each have their own.
                File.Copy(templateFile, virtualFile);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();

                var workSheet = handler.GetWorksheet(0);
                BuildWorkSheet(handler, workSheet, list,queryModel.VoucherType);

                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Any failure, from a missing template to a sheet error, reaches the caller as an
                // ArgumentException with the same message and the original as its inner exception.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                handler?.Dispose();
                // The handler is disposed before its working copy is deleted, whether the build
                // succeeded or threw.
                File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// Opens the import template itself, not a copy, whatever the voucher type, and returns it
        /// with only the default configuration applied.
        /// </summary>
        public async Task<MemoryStream> GetFileTemplate()
        {
            ExcelFileHandler? handler = null;
            try
            {
                string templateFile = Path.Combine(_folderPath, "TemplateImportStock.xlsx");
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
        /// Voucher i goes to row i + 2, so the first lands in row 2 and the tenth in row 11.
        /// Columns A to D get the centred table style, and each cell's row is autofitted.
        /// </summary>
        private void BuildWorkSheet(
       ExcelFileHandler handler,
       Syncfusion.XlsIO.IWorksheet workSheet,
       List<SWarehouse.Entities.StockInventory> stockInventories,string voucherType)
        {
            var styleBorder = handler.CreateStyleTableRowCenter();
       
            for (int i = 0; i < stockInventories.Count; i++)
            {
                for (int j = 1; j <= 4; j++)
                {
                    workSheet.Range[i + 2, j].CellStyle = styleBorder;
                    workSheet.Range[i + 2, j].AutofitRows();
                }
                workSheet.Range[$"A{i + 2}"].Text = stockInventories[i].Name;
                // A missing voucher date leaves column B empty; dates are written as dd/MM/yyyy
                // text.
                workSheet.Range[$"B{i + 2}"].Text = stockInventories[i].VoucherDate.HasValue ? stockInventories[i].VoucherDate.Value.ToString("dd/MM/yyyy") : "";

                // Column C shows the destination location for imports and the source location for
                // exports; any other type leaves it blank.
                switch (voucherType)
                {
                    case "stock-import":
                        workSheet.Range[$"C{i + 2}"].Text = stockInventories[i].LocationDestName;
                        break;

                    case "stock-export":
                        workSheet.Range[$"C{i + 2}"].Text = stockInventories[i].LocationSrcName;
                        break;

                    default:
                        break;
                }
                workSheet.Range[$"D{i + 2}"].Text = stockInventories[i].AccoungtingObjectName;
            }
        }
    }
}
