/*
 * Builds Excel downloads for warehouse documents: a list of stock-import receipts, the lines of
 * one stock-export voucher, and the detail of one inventory-minutes node. Each public method loads
 * its data through an injected service and copies a fixed template to a uniquely named working
 * file. It opens that copy with ExcelFileHandler, passes the first worksheet to a private builder,
 * and returns the saved workbook as a MemoryStream. Each builder writes header cells, then a table
 * from a fixed start row, then a signature row after three empty rows. When there is nothing to
 * export, the bare template is returned instead.
 */
using Microsoft.AspNetCore.Http;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using Syncfusion.XlsIO;
using System.Text.Json;
using GALREVAN.SLibrary.ExcelFlow.Business;
using GALREVAN.SLibrary.ExcelFlow.Business.Model;
using GALREVAN.SWarehouse.Business.Stock.StockMove;
using GALREVAN.FileManagementService.Business;
using GALREVAN.Framework.Common;
using GALREVAN.SLibraryFileIntegration.Bussiness;
using GALREVAN.SLibrary.Business.Services.WE.Efile;
using GALREVAN.SWarehouse.Business.Stock.StockInventory;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SWarehouse.Business.Models.StockInventory;
using GALREVAN.SWarehouse.Business.Models.StockMove;
using GALREVAN.SWarehouse.Business.Extend;
using GALREVAN.SLibrary.Models.Efile;
using GALREVAN.FileManagementService.Models;

namespace GALREVAN.SLibrary.ExcelFlow.Business
{
    /// <summary>
    /// Keeps no per-export state in fields; every call holds its paths, handler and data in locals,
    /// so separate calls do not share a working file.
    /// </summary>
    public class InventoryExportService : IInventoryExportService
    {
        private readonly IStockMoveService _stockMoveService;
        private readonly IStockInventoryServiceV2 _stockInventoryServiceV2;
        private readonly INodeService _nodeService;
        /// <summary>
        /// Folder beside the application's base directory that holds both the templates and the
        /// temporary working copies made from them.
        /// </summary>
        private string _folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile");
        public InventoryExportService(IStockMoveService stockMoveService, IStockInventoryServiceV2 stockInventoryServiceV2,INodeService nodeService)
        {
            _stockMoveService = stockMoveService;
            _stockInventoryServiceV2 = stockInventoryServiceV2;
            _nodeService = nodeService;
        }

        /// <summary>
        /// Xuất danh sách nhật nhập kho
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        public async Task<MemoryStream?> GetFileExcelStockImport(Guid applicationId, StockMoveQueryModel queryModel)
        {
            string filePathTemplate = "";
            string filePathVirtual = "";
            // lấy all records tìm kiếm
            queryModel.CurrentPage = 1;
            // The query starts at page 1 with 999 rows a page, and the pages after the first are
            // read too, so receipts beyond the first 999 results are exported as well.
            queryModel.PageSize = 999;
            // The first call also reports TotalPages, which bounds the loop below.
            var data = await _stockMoveService.GetFilterAsync(applicationId, queryModel);
            // The caller's queryModel is reused and mutated, so after this loop its CurrentPage is
            // left at TotalPages + 1, or at 2 when there is a single page.
            for (queryModel.CurrentPage = 2; queryModel.CurrentPage <= data.TotalPages; queryModel.CurrentPage++)
            {
                // Each later page is appended after the earlier ones, so the combined list keeps
                // the service's page order before the sort below.
                data.Content = data.Content.Concat((await _stockMoveService.GetFilterAsync(applicationId, queryModel)).Content).ToList();
            }
            // Filtering happens in memory after every page is fetched, so the paging covers all
            // moves the query matched, not only imports; rows are then ordered by Date, with
            // Reference breaking ties.
            var stockImport = data.Content.Where(s => s.ReferenceType == "stock-import")
                .OrderBy(s => s.Date)
                .ThenBy(s=>s.Reference)
                .ToList();
            filePathTemplate = Path.Combine(_folderPath, "TemplateStockImport.xlsx");
            // A fresh GUID in the name gives each export its own working file, so two exports
            // running at once never copy onto or delete each other's file.
            filePathVirtual = Path.Combine(_folderPath, $"Virtual_{Guid.NewGuid()}_TemplateStockImport.xlsx");
            // Only an empty import list leads here; no working copy has been made yet, so the
            // finally block below is not involved.
            if (data == null || !stockImport.Any())
            {
                // xuất file không có dữ liệu (chỉ có templace)
                return await ExcelHelper.GetFileTemplate(_folderPath, "TemplateStockImport.xlsx");
            }
            // Declared before the try so the finally block can tell whether the handler was ever
            // created; if File.Copy fails it stays null and Dispose is skipped.
            ExcelFileHandler handler = null;
            try
            {
                // Tạo bản sao của template
                File.Copy(filePathTemplate, filePathVirtual);
                // Mở file template
                handler = new ExcelFileHandler(filePathVirtual, FileMode.Open);
                handler.DefaultConfigureExcel();
                IWorksheet workSheet = handler.GetWorksheet(0);
                // Xây dựng worksheet
                BuildWorkSheetStockImport(handler, workSheet, stockImport);
                // Trả về file đã được tạo
                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Every failure, whatever its type, reaches the caller as an ArgumentException
                // carrying the original message, with the original exception kept as the inner
                // one.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                // Disposal comes before the delete so anything the handler holds on the working
                // file is released first; File.Delete does not throw for a missing file, so this
                // is harmless when the copy never happened.
                handler?.Dispose();
                // The working copy is deleted in every outcome, so a failed export does not leave
                // a file behind.
                File.Delete(filePathVirtual);
            }
        }

        /// <summary>
        /// Xuất chi tiết phiếu xuất kho
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<MemoryStream?> GetFileExcelStockExportDetail(Guid applicationId, Guid id)
        {
            string filePathTemplate = "";
            string filePathVirtual = "";
            // Looks up a single voucher by id; a null result selects the template-only fallback
            // below.
            var data = await _stockInventoryServiceV2.FindAsync(applicationId, id);
            filePathTemplate = Path.Combine(_folderPath, "TemplateStockExportDetail.xlsx");
            filePathVirtual = Path.Combine(_folderPath, $"Virtual_{Guid.NewGuid()}_TemplateStockExportDetail.xlsx");
            if (data == null)
            {
                // xuất file không có dữ liệu (chỉ có templace)
                return await ExcelHelper.GetFileTemplate(_folderPath, "TemplateStockExportDetail.xlsx");
            }
            ExcelFileHandler handler = null;
            try
            {
                // Tạo bản sao của template
                File.Copy(filePathTemplate, filePathVirtual);
                // Mở file template
                handler = new ExcelFileHandler(filePathVirtual, FileMode.Open);
                handler.DefaultConfigureExcel();
                IWorksheet workSheet = handler.GetWorksheet(0);
                // Xây dựng worksheet
                BuildWorkSheetStockExportDetail(handler, workSheet, data);
                // Trả về file đã được tạo
                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Same wrapping as in the import export: callers see an ArgumentException with the
                // original as its inner exception.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                handler?.Dispose();
                // The working copy is removed whether building succeeded or threw, after the
                // handler is released.
                File.Delete(filePathVirtual);
            }
        }

        /// <summary>
        ///   Xuất biên bản nghiệm thu chứng nhậnnkiểm kê
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="id"></param>
        /// <param name="actor"></param>
        /// <returns></returns>
        public async Task<MemoryStream?> GetFileExcelBookExportMinutesDetail(Guid applicationId, Guid id, RequestUser actor)
        {
            string filePathTemplate = "";
            string filePathVirtual = "";
            // Fixed category that tells the node service which kind of node the id is looked up
            // under.
            string categoryCode = "book-export-minutes";
            // The requesting user is passed through to the lookup together with the category and
            // id.
            var data = await _nodeService.FindAsync(applicationId, categoryCode, id, actor);
            filePathTemplate = Path.Combine(_folderPath, "TemplateBookExportMinutesDetail.xlsx");
            filePathVirtual = Path.Combine(_folderPath, $"Virtual_{Guid.NewGuid()}_TemplateBookExportMinutesDetail.xlsx");
            if (data == null)
            {
                // xuất file không có dữ liệu (chỉ có templace)
                return await ExcelHelper.GetFileTemplate(_folderPath, "TemplateBookExportMinutesDetail.xlsx");
            }
            ExcelFileHandler handler = null;
            try
            {
                // Tạo bản sao của template
                File.Copy(filePathTemplate, filePathVirtual);
                // Mở file template
                handler = new ExcelFileHandler(filePathVirtual, FileMode.Open);
                handler.DefaultConfigureExcel();
                IWorksheet workSheet = handler.GetWorksheet(0);
                // Xây dựng worksheet
                BuildWorkSheetBookExportMinutesDetail(handler, workSheet, data);
                // Trả về file đã được tạo
                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                handler?.Dispose();
                File.Delete(filePathVirtual);
            }
        }


        #region Hepler
        /// <summary>
        /// Writes one row per receipt into columns A to G, starting at row 5, then a signature row.
        /// It assumes rows above 5 hold the template's own title and headers.
        /// </summary>
        private void BuildWorkSheetStockImport(ExcelFileHandler handler, IWorksheet workSheet, List<StockMoveModel> data )
        {
            var styleLeft = handler.CreateStyleTableRowLeft();
            var styleRight = handler.CreateStyleTableRowRight();
            // Row i of the list lands on worksheet row i + 5, so the first receipt fills row 5 and
            // the tenth fills row 14.
            int tableRow = 5;
            for (int i = 0; i < data.Count; i++)
            {
                // Dates are written as text in day/month/year form; a receipt without a date gets
                // an empty cell rather than a placeholder.
                workSheet.Range[$"A{(i+ tableRow)}"].Text = data[i].Date.HasValue? data[i].Date.Value.ToString("dd/MM/yyyy"):"";
                workSheet.Range[$"A{(i + tableRow)}"].CellStyle = styleLeft;

                workSheet.Range[$"B{(i + tableRow)}"].Text = data[i].Reference;
                workSheet.Range[$"B{(i + tableRow)}"].CellStyle = styleLeft;

                workSheet.Range[$"C{(i + tableRow)}"].Text = data[i].LocationDestName;
                workSheet.Range[$"C{(i + tableRow)}"].CellStyle = styleLeft;

                workSheet.Range[$"D{(i + tableRow)}"].Text = data[i].ObjectCode;
                workSheet.Range[$"D{(i + tableRow)}"].CellStyle = styleLeft;

                workSheet.Range[$"E{(i + tableRow)}"].Text = data[i].ObjectName;
                workSheet.Range[$"E{(i + tableRow)}"].CellStyle = styleLeft;

                // A missing quantity becomes zero, and Convert.ToInt32 makes the cell a whole
                // number, stored as a number so it stays right-aligned and usable in sums.
                var qty = data[i].ProductQty.GetValueOrDefault();
                workSheet.Range[$"F{(i + tableRow)}"].Number = Convert.ToInt32(qty);
                workSheet.Range[$"F{(i + tableRow)}"].CellStyle = styleRight;

                workSheet.Range[$"G{(i + tableRow)}"].Text = data[i].Unit;
                workSheet.Range[$"G{(i + tableRow)}"].CellStyle = styleLeft;
            }
            // With 10 receipts the data fills rows 5 to 14; 5 + 10 + 3 = 18, so rows 15 to 17 stay
            // empty and the signature titles go on row 18.
            int footerRow = tableRow + data.Count + 3;
            workSheet.Range[$"A{footerRow}:B{footerRow}"].Merge();
            workSheet.Range[$"A{footerRow}:B{footerRow}"].Text = "NGƯỜI LẬP PHIẾU";

            workSheet.Range[$"C{footerRow}:D{footerRow}"].Merge();
            workSheet.Range[$"C{footerRow}:D{footerRow}"].Text = "NGƯỜI GIAO HÀNG";

            workSheet.Range[$"E{footerRow}"].Text = "THỦ KHO";

            workSheet.Range[$"F{footerRow}:G{footerRow}"].Merge();
            workSheet.Range[$"F{footerRow}:G{footerRow}"].Text = "GIÁM ĐỐC";

            // The font and alignment are set on the whole A:G span after merging, so both the
            // merged pairs and the single THỦ KHO cell in E are covered.
            workSheet.Range[$"A{footerRow}:G{footerRow}"].CellStyle.Font.Size = 14;
            workSheet.Range[$"A{footerRow}:G{footerRow}"].CellStyle.Font.Bold = true;
            workSheet.Range[$"A{footerRow}:G{footerRow}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
            // Row heights are fitted last, after all text including the larger footer font is in
            // place.
            workSheet.UsedRange.AutofitRows();
        }


        /// <summary>
        /// Fills the voucher header into column B and its lines into columns A to E from row 10,
        /// then adds a four-column signature row.
        /// </summary>
        private void BuildWorkSheetStockExportDetail(ExcelFileHandler handler, IWorksheet workSheet, StockInventoryResponseModelV2  data)
        {
            var styleLeft = handler.CreateStyleTableRowLeft();
            var styleRight = handler.CreateStyleTableRowRight();
            int tableRow = 3;
            // Header values go into B3 to B7 in a fixed order: name, accounting object, source
            // location, voucher date, origin; the labels are expected to sit in the template's
            // column A.
            workSheet.Range[$"B{tableRow}"].Text = data.Name;
            workSheet.Range[$"B{tableRow + 1}"].Text = data.AccoungtingObjectName;
            workSheet.Range[$"B{tableRow + 2}"].Text = data.LocationSrcName;
            workSheet.Range[$"B{tableRow + 3}"].Text = data.VoucherDate.HasValue? data.VoucherDate.Value.ToString("dd/MM/yyyy") : ""; 
            workSheet.Range[$"B{tableRow + 4}"].Text = data.Origin;

            // Lines start at row 10, so rows 8 and 9 are left to the template's table heading.
            int dataRow = 10;
            for (int i = 0; i < data.StockInventoryLines.Count; i++)
            {
                workSheet.Range[$"A{(i + dataRow)}"].Text = data.StockInventoryLines[i].ObjectCode;
                workSheet.Range[$"A{(i + dataRow)}"].CellStyle = styleLeft;

                workSheet.Range[$"B{(i + dataRow)}"].Text = data.StockInventoryLines[i].ObjectName;
                workSheet.Range[$"B{(i + dataRow)}"].CellStyle = styleLeft;

                workSheet.Range[$"C{(i + dataRow)}"].Text = data.StockInventoryLines[i].PackageName;
                workSheet.Range[$"C{(i + dataRow)}"].CellStyle = styleLeft;

                // The quantity is converted to a whole number before being stored as a numeric
                // cell.
                workSheet.Range[$"D{(i + dataRow)}"].Number = Convert.ToInt32(data.StockInventoryLines[i].ProductQuantity);
                workSheet.Range[$"D{(i + dataRow)}"].CellStyle = styleRight;

                workSheet.Range[$"E{(i + dataRow)}"].Text = data.StockInventoryLines[i].Unit;
                workSheet.Range[$"E{(i + dataRow)}"].CellStyle = styleLeft;
            }
            // Chữ ký
            int signRow = dataRow + data.StockInventoryLines.Count +3;
            // With 4 lines the table fills rows 10 to 13 and the signatures go on row 10 + 4 + 3 =
            // 17; each title takes one cell, A to D, with no merging.
            workSheet.Range[$"A{signRow}"].Text = "NGƯỜI LẬP PHIẾU";
            workSheet.Range[$"B{signRow}"].Text = "NGƯỜI GIAO HÀNG";
            workSheet.Range[$"C{signRow}"].Text = "THỦ KHO";
            workSheet.Range[$"D{signRow}"].Text = "GIÁM ĐỐC";
            workSheet.Range[$"A{signRow}:D{signRow}"].CellStyle.Font.Bold = true;
            workSheet.Range[$"A{signRow}:D{signRow}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
            workSheet.UsedRange.AutofitRows();
        }


        /// <summary>
        /// Reads the node's code and name plus values from its metadata into the header. It then
        /// deserializes the detail list from the metadata, writes it from row 11 in columns A to E,
        /// and adds a signature row.
        /// </summary>
        private void BuildWorkSheetBookExportMinutesDetail(ExcelFileHandler handler, IWorksheet workSheet, NodeFullResponseModel data)
        {
            var styleLeft = handler.CreateStyleTableRowLeft();
            var styleRight = handler.CreateStyleTableRowRight();
            int tableRow = 3;
            workSheet.Range[$"B{tableRow}"].Text = data.Code;
            workSheet.Range[$"B{tableRow + 1}"].Text = data.Name;
            // Values not held directly on the node come from its metadata fields, looked up by
            // key.
            workSheet.Range[$"B{tableRow + 2}"].Text = data.MetadataObj.GetMetaFieldValue("AccountingObjectName");
            // Start and end times are stored as strings, parsed with DateTime.Parse under the
            // current culture and rewritten as day/month/year; an empty or missing value gives an
            // empty cell.
            workSheet.Range[$"B{tableRow + 3}"].Text = !string.IsNullOrEmpty(data.MetadataObj.GetMetaFieldValue("StartTime")) ? DateTime.Parse(data.MetadataObj.GetMetaFieldValue("StartTime")).ToString("dd/MM/yyyy") : "";
            workSheet.Range[$"B{tableRow + 4}"].Text = !string.IsNullOrEmpty(data.MetadataObj.GetMetaFieldValue("EndTime")) ? DateTime.Parse(data.MetadataObj.GetMetaFieldValue("EndTime")).ToString("dd/MM/yyyy") : "";

            int dataRow = 11;
            // chi tiết
            List<InventoryDetailModel> details = JsonSerializer.Deserialize<List<InventoryDetailModel>>(data.MetadataObj.GetMetaFieldValue("Inventorydetails"));
            // The detail rows are stored as a JSON array under the Inventorydetails key;
            // System.Text.Json matches property names case-sensitively by default, so the JSON
            // names must match InventoryDetailModel exactly.
            for (int i = 0; i < details.Count; i++)
            {
                workSheet.Range[$"A{(i + dataRow)}"].Text = details[i].ObjectName;
                workSheet.Range[$"A{(i + dataRow)}"].CellStyle = styleLeft;

                workSheet.Range[$"B{(i + dataRow)}"].Text = details[i].LocationDestName;
                workSheet.Range[$"B{(i + dataRow)}"].CellStyle = styleLeft;

                workSheet.Range[$"C{(i + dataRow)}"].Text = details[i].PackageName;
                workSheet.Range[$"C{(i + dataRow)}"].CellStyle = styleLeft;

                // Unlike the other two exports, the quantity is cast to double, so fractional
                // amounts are kept in the cell.
                workSheet.Range[$"D{(i + dataRow)}"].Number = (double)details[i].ProductQty;
                workSheet.Range[$"D{(i + dataRow)}"].CellStyle = styleRight;

                workSheet.Range[$"E{(i + dataRow)}"].Text = details[i].Unit;
                workSheet.Range[$"E{(i + dataRow)}"].CellStyle = styleLeft;
            }
            // Chữ ký
            int signRow = dataRow + details.Count + 3;
            // With 3 detail rows the data fills rows 11 to 13 and the signatures go on row 11 + 3
            // + 3 = 17.
            workSheet.Range[$"A{signRow}"].Text = "NGƯỜI LẬP PHIẾU";
            workSheet.Range[$"B{signRow}"].Text = "NGƯỜI GIAO HÀNG";
            // THỦ KHO spans C and D, so GIÁM ĐỐC moves to column E and the bold, centered styling
            // covers A through E.
            workSheet.Range[$"C{signRow}:D{signRow}"].Merge();
            workSheet.Range[$"C{signRow}:D{signRow}"].Text = "THỦ KHO";
            workSheet.Range[$"E{signRow}"].Text = "GIÁM ĐỐC";
            workSheet.Range[$"A{signRow}:E{signRow}"].CellStyle.Font.Bold = true;
            workSheet.Range[$"A{signRow}:E{signRow}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
            workSheet.UsedRange.AutofitRows();
        }
        #endregion

    }
}
