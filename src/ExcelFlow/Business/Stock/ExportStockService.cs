/*
 * Exports stock vouchers of one voucher type to an Excel sheet. GetFileExcel reads every page of
 * vouchers of that type from the stock inventory service and narrows them in memory to the
 * caller's date range. It then fills a private copy of the template through BuildWorkSheet and
 * returns it as a memory stream. If the first page holds no vouchers, it returns the untouched
 * template from GetFileTemplate instead. Failures while building the workbook reach the caller as
 * an ArgumentException wrapping the original.
 */
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.SLibrary.ExcelFlow.Business.Model;
using GALREVAN.SWarehouse.Business.Models.StockInventory;
using GALREVAN.SWarehouse.Business.Stock.StockInventory;
using GALREVAN.SWarehouse.Entities.Enums;
using GALREVAN.SWarehouse.Entities;
using Syncfusion.Drawing;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Stock
{
    public class ExportStockService : IExportStockService
    {
        private readonly IStockInventoryService _stockInventoryService;
        /// <summary>
        /// Templates are read from, and working copies written to, the ExportFile folder under the
        /// application base directory.
        /// </summary>
        private string _folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile");
        public ExportStockService(IStockInventoryService stockInventoryService)
        {
            _stockInventoryService = stockInventoryService;
        }
        public async Task<MemoryStream> GetFileExcel(Guid applicationId, StockQueryModel queryModel)
        {
            string templateFile = Path.Combine(_folderPath, "TemplateImportExportStock.xlsx");
            string virtualFile = Path.Combine(_folderPath, $"Virtual_{Guid.NewGuid()}_TemplateImportExportStock.xlsx");
            // Vouchers of the type are fetched 999 a page and every page is read; date filtering
            // happens afterwards in memory, over all of them.
            var stockQuery = new StockInventoryQueryModel()
            {
                CurrentPage = 1,
                PageSize = 999,
                VoucherType = queryModel.VoucherType,
            };
            var data = await _stockInventoryService.GetFilterAsync(applicationId, stockQuery);
            List<StockInventory> stockInventories = data.Content.ToList();
            // The first page was already read above, so the loop starts at page 2 and reuses the
            // same query object. With TotalPages of 3 it requests pages 2 and 3; with TotalPages
            // of 1 or less it requests nothing more.
            for (stockQuery.CurrentPage = 2; stockQuery.CurrentPage <= data.TotalPages; stockQuery.CurrentPage++)
            {
                stockInventories.AddRange((await _stockInventoryService.GetFilterAsync(applicationId, stockQuery)).Content);
            }
            if (queryModel.VoucherDateFrom.HasValue)
            {
                // The lower bound is moved to midnight of its day and written back onto the
                // caller's model. A voucher stamped at 08:00 on the From day is therefore kept.
                queryModel.VoucherDateFrom = new DateTime(queryModel.VoucherDateFrom.Value.Year, queryModel.VoucherDateFrom.Value.Month, queryModel.VoucherDateFrom.Value.Day, 0, 0, 0);
                stockInventories = stockInventories.Where(x => x.VoucherDate >= queryModel.VoucherDateFrom).ToList();
            }

            if (queryModel.VoucherDateTo.HasValue)
            {
                // The upper bound becomes 23:59:59 of its day, so a To date of the 5th keeps
                // vouchers stamped late on the 5th. A voucher with no VoucherDate fails either
                // lifted comparison and is dropped whenever a bound is set.
                queryModel.VoucherDateTo = new DateTime(queryModel.VoucherDateTo.Value.Year, queryModel.VoucherDateTo.Value.Month, queryModel.VoucherDateTo.Value.Day, 23, 59, 59);
                stockInventories = stockInventories.Where(x => x.VoucherDate <= queryModel.VoucherDateTo).ToList();
            }
            // This check looks at the first page as fetched, before date filtering. A date range
            // that excludes every voucher therefore still produces the filled template with no
            // data rows.
            if (data is null || !data.Content.Any())
            {
                return await GetFileTemplate();
            }
            ExcelFileHandler handler = null;
            try
            {
                // The virtual file's name carries a new Guid, so two exports running at once on
                // the same folder each copy their own; finally removes the copy afterwards.
                File.Copy(templateFile, virtualFile);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();

                var workSheet = handler.GetWorksheet(0);

                BuildWorkSheet(handler, workSheet, stockInventories, queryModel.VoucherType);

                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                handler?.Dispose();
                File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// Writes one voucher per row from row 2: the upper-cased name in A, the date as dd/MM/yyyy
        /// in B, a location in C, the accounting object name in D and a state label in E. Every
        /// column is left-aligned except E, which is centred. For the "stock-import" type it first
        /// relabels the C1 header and gives it a bold, yellow, bordered, centred style added to the
        /// workbook.
        /// </summary>
        private void BuildWorkSheet(ExcelFileHandler handler, IWorksheet workSheet, List<StockInventory> stockInventories, string type)
        {
            var styleOfRow = handler.CreateStyleTableRowLeft();
            var styleOfRowCenter = handler.CreateStyleTableRowCenter();
            if (type == "stock-import")
            {
                var rangeHeader = workSheet.Range["C1"];
                rangeHeader.Text = "Địa điểm đích";
                IStyle style = workSheet.Workbook.Styles.Add("HeaderStyle_C1");
                style.Color = Color.Yellow;
                style.Font.Bold = true;
                style.Font.Size = 14;
                style.Font.FontName = "Times New Roman";
                style.HorizontalAlignment = ExcelHAlign.HAlignCenter;
                style.VerticalAlignment = ExcelVAlign.VAlignCenter;
                style.Borders[ExcelBordersIndex.EdgeBottom].LineStyle = ExcelLineStyle.Thin;
                style.Borders[ExcelBordersIndex.EdgeTop].LineStyle = ExcelLineStyle.Thin;
                style.Borders[ExcelBordersIndex.EdgeLeft].LineStyle = ExcelLineStyle.Thin;
                style.Borders[ExcelBordersIndex.EdgeRight].LineStyle = ExcelLineStyle.Thin;
                rangeHeader.CellStyle = style;
            }
            for (int i = 0; i < stockInventories.Count; i++)
            {
                workSheet.Range[$"A{i + 2}"].Text = stockInventories[i].Name.ToUpper();
                workSheet.Range[$"A{i + 2}"].CellStyle = styleOfRow;
                workSheet.Range[$"B{i + 2}"].Text = stockInventories[i].VoucherDate.HasValue ? stockInventories[i].VoucherDate.Value.ToString("dd/MM/yyyy") : "";
                workSheet.Range[$"B{i + 2}"].CellStyle = styleOfRow;

                // The source location is shown when present. Otherwise the destination location is
                // shown, and the cell is empty if both are missing.
                workSheet.Range[$"C{i + 2}"].Text = (string.IsNullOrEmpty(stockInventories[i].LocationSrcName)) ? (stockInventories[i].LocationDestName ?? string.Empty) : stockInventories[i].LocationSrcName;
                workSheet.Range[$"C{i + 2}"].CellStyle = styleOfRow;

                workSheet.Range[$"D{i + 2}"].Text = !string.IsNullOrEmpty(stockInventories[i].AccoungtingObjectName)? stockInventories[i].AccoungtingObjectName.ToString(): string.Empty;
                workSheet.Range[$"D{i + 2}"].CellStyle = styleOfRow;

                // Only Draft and Approved write a label. Any other state writes no text in column
                // E, but the centred style is still applied below.
                switch (stockInventories[i].StateObj)
                {
                    case StockStateEnum.Draft:
                        workSheet.Range[$"E{i + 2}"].Text = "Bản nháp";
                        break;
                    case StockStateEnum.Approved:
                        workSheet.Range[$"E{i + 2}"].Text = "Đã duyệt";
                        break;
                    default:
                        break;
                }
                workSheet.Range[$"E{i + 2}"].CellStyle = styleOfRowCenter;
            }
            // Row heights are fitted once, after all rows are written, so they follow the final
            // cell contents.
            workSheet.Range.AutofitRows();
        }

        /// <summary>
        /// Returns the template as stored, with only the default configuration applied, and opens
        /// it in place without making a copy. GetFileExcel uses it when the first page of vouchers
        /// is empty.
        /// </summary>
        public async Task<MemoryStream> GetFileTemplate()
        {
            ExcelFileHandler handler = null;
            try
            {
                string templateFile = Path.Combine(_folderPath, "TemplateImportExportStock.xlsx");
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
    }
}
