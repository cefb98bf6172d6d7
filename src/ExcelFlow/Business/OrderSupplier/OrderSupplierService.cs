/*
 * Builds downloadable Excel and Word reports from order data. Each export first loads its rows,
 * from the line-item repository, from a Dapper stored-procedure call or from the order service. It
 * then copies a template to a working file with a unique name, opens that copy through a file
 * handler and fills one worksheet or document with a builder method. The result comes back as a
 * MemoryStream. If a method's own emptiness test finds no data, it returns the blank template from
 * a helper instead. Every export rethrows failures as ArgumentException and, in a finally block,
 * disposes the handler and deletes the working copy.
 */
using Dapper;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.SystemParameters.Business;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.Framework.Common;
using GALREVAN.OrderService.Business;
using GALREVAN.OrderService.Entities;
using GALREVAN.OrderService.Entities.Enums;
using GALREVAN.OrderService.Entities.Interfaces;
using GALREVAN.SLibrary.Business.Order;
using GALREVAN.SLibrary.DB;
using GALREVAN.SLibrary.ExcelFlow.Business.Constants;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System.Data.Common;
using Color = Syncfusion.Drawing.Color;
using IStyle = Syncfusion.XlsIO.IStyle;
using IFont = Syncfusion.XlsIO.IFont;
using Syncfusion.DocIO.DLS;


namespace GALREVAN.SLibrary.ExcelFlow.Business.OrderSupplier
{
    /// <summary>
    /// Turns order line items, stored-procedure rows and single orders into report files laid out
    /// to match fixed templates under an export folder.
    /// </summary>
    public class OrderSupplierService : IOrderSupplierService
    {
        private readonly SLibraryDbContext _dbContext;
        private readonly IOrderLineItemRepository _orderLineItemRepository;
        private readonly IOrderService _orderService;
        private readonly ISysParamService _sysParamService;
        /// <summary>
        /// Templates for the supplier-order and borrowing-rate exports live in an ExportFile folder
        /// under the application's base directory; the other exports use
        /// ExcelFlowConstants.FolderPath instead.
        /// </summary>
        private string _folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile");

        public OrderSupplierService(SLibraryDbContext dbContext, IOrderLineItemRepository orderLineItemRepository, OrderService.Business.IOrderService orderService, ISysParamService sysParamService)
        {
            _dbContext = dbContext;
            _orderLineItemRepository = orderLineItemRepository;
            _orderService = orderService;
            _sysParamService = sysParamService;
        }

        /// <summary>
        /// Delegates to the shared line-item export with the "supplier-orders" type, which selects
        /// the additional-statistics template and the supplier-order sheet builder.
        /// </summary>
        public async Task<MemoryStream> GetFileExcelAdditionalStatistics(Guid applicationId, OrderLineItemQueryModel queryModel)
        {
            return await GetFileExcel(applicationId, queryModel, "supplier-orders");
        }
        /// <summary>
        /// Delegates to the stored-procedure path, so the borrowing-rate report never goes through
        /// the line-item repository.
        /// </summary>
        public async Task<MemoryStream> GetFileExcelBorrowingRate(Guid applicationId, ThongKeTiLeDatMuonQueryModel queryModel)
        {
            return await GetFileExcelBorrow(applicationId, queryModel);
        }

        /// <summary>
        /// Shared export for line-item reports: type picks the template and working-copy names, and
        /// the repository query supplies the rows. Only the "supplier-orders" type has a sheet
        /// builder here, so the "borrow" branch sets up its template but fills no rows.
        /// </summary>
        private async Task<MemoryStream> GetFileExcel(Guid applicationId, OrderLineItemQueryModel queryModel, string type)
        {
            string templateFile = "";
            string virtualFile = "";

            // The query model is passed through unchanged, so paging comes from the caller; only
            // the page the repository returns is exported.
            Pagination<BaseOrderLineItemEntity>? data = await _orderLineItemRepository.GetAllAsync(applicationId, queryModel);

            if (type.Equals("supplier-orders"))
            {
                templateFile = Path.Combine(_folderPath, "TemplateAdditionalStatistics.xlsx");
                // A fresh Guid in each working-copy name keeps concurrent exports from copying
                // over or deleting each other's file.
                virtualFile = Path.Combine(_folderPath, $"Virtual_{Guid.NewGuid()}_TemplateAdditionalStatistics.xlsx");
                // Both a null result and an empty page count as no data, and the caller gets the
                // untouched template.
                if (data == null || !data.Content.Any())
                {
                    return await ExcelHelper.GetFileTemplate(_folderPath, "TemplateAdditionalStatistics.xlsx");
                }
            }
            if (type.Equals("borrow"))
            {
                templateFile = Path.Combine(_folderPath, "TemplateBorrowingRate.xlsx");
                virtualFile = Path.Combine(_folderPath, $"Virtual_{Guid.NewGuid()}_TemplateBorrowingRate.xlsx");
                if (data == null || !data.Content.Any())
                {
                    return await ExcelHelper.GetFileTemplate(_folderPath, "TemplateBorrowingRate.xlsx");
                }
            }

            ExcelFileHandler? handler = null;

            try
            {
                // The handler edits a working copy of this call's own and never the template
                // itself; the finally block deletes the copy.
                File.Copy(templateFile, virtualFile);
                // The handler opens the copy, not the template, so the template on disk stays
                // unchanged for later calls.
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();
                IWorksheet workSheet = handler.GetWorksheet(0);
                if (type.Equals("supplier-orders"))
                {
                    BuildWorkSheetSupplierOrder(handler, workSheet, data.Content.ToList()!);
                }

                // SaveMemoryStream runs before the finally block, so the stream is complete before
                // the working copy is removed; Task.FromResult only wraps a value already
                // computed.
                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Any failure, including a missing template or an unparsable date in the builder,
                // reaches callers as ArgumentException carrying the original message, with the
                // original as InnerException.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                // The handler opened the working copy, so it is disposed before the delete. If
                // File.Copy failed, handler is still null, and File.Delete does nothing for a path
                // that does not exist.
                handler?.Dispose();
                File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// Runs the BctkTiLeDatMuon stored procedure on the EF context's own connection with the
        /// date range, rate and application id. It then fills the borrowing-rate template with the
        /// returned rows.
        /// </summary>
        private async Task<MemoryStream> GetFileExcelBorrow(Guid applicationId, ThongKeTiLeDatMuonQueryModel queryModel)
        {
            // Parameter names must match the procedure's parameter names, because Dapper binds
            // DynamicParameters by name.
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("FromDate", queryModel.FromDate);
            parameters.Add("ToDate", queryModel.ToDate);
            parameters.Add("Rate", queryModel.Rate);
            parameters.Add("ApplicationId", applicationId);

            DbConnection connection = _dbContext.Database.GetDbConnection();

            IEnumerable<ThongKeTiLeDatMuonResponseModel> data =
               await connection.QueryAsync<ThongKeTiLeDatMuonResponseModel>
               ("BctkTiLeDatMuon", parameters, null, null, CommandType.StoredProcedure);
            string templateFile = Path.Combine(_folderPath, "TemplateBorrowingRate.xlsx");
            string virtualFile = Path.Combine(_folderPath, $"Virtual_{Guid.NewGuid()}_TemplateBorrowingRate.xlsx");
            // Here the empty check is on the query result itself, not on a pagination wrapper, and
            // an empty result returns the blank borrowing-rate template.
            if (data == null || !data.Any())
            {
                return await ExcelHelper.GetFileTemplate(_folderPath, "TemplateBorrowingRate.xlsx");
            }

            ExcelFileHandler? handler = null;
            try
            {
                File.Copy(templateFile, virtualFile);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();
                IWorksheet workSheet = handler.GetWorksheet(0);
                BuildWorkSheetBorrow(handler, workSheet, data!.ToList()!);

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
        /// Writes one row per line item, starting at row 2: item i goes to row i + 2, so the third
        /// item (i = 2) lands on row 4. Columns A to F hold name, customer, two metadata dates,
        /// quantity and status label.
        /// </summary>
        private void BuildWorkSheetSupplierOrder(ExcelFileHandler handler, IWorksheet workSheet, List<BaseOrderLineItemEntity> lineItems)
        {
            IStyle centerStyle = handler.CreateStyleTableRowCenter();
            for (int i = 0; i < lineItems.Count; i++)
            {
                // Applies the centred style to columns 1 through 6 (A to F) of the row before the
                // text is written, so each filled cell is styled.
                for (int j = 1; j <= 6; j++)
                {
                    workSheet.Range[i + 2, j].CellStyle = centerStyle;
                }

                workSheet.Range[$"A{i + 2}"].Text = lineItems[i].ItemName;
                workSheet.Range[$"B{i + 2}"].Text = lineItems[i].CustomerName;
                // The order date comes from the item's metadata field NgayDatHang. An empty value
                // leaves the cell blank. A present value goes through DateTime.Parse with the
                // current culture, so text that does not parse throws and aborts the whole export.
                workSheet.Range[$"C{i + 2}"].Text = !string.IsNullOrEmpty(ExcelHepler.GetFieldValue(lineItems[i].MetadataContentObjs!, "NgayDatHang"))
                ? DateTime.Parse(ExcelHepler.GetFieldValue(lineItems[i].MetadataContentObjs!, "NgayDatHang")).ToString("dd/MM/yyyy")
                    : "";
                workSheet.Range[$"D{i + 2}"].Text = !string.IsNullOrEmpty(ExcelHepler.GetFieldValue(lineItems[i].MetadataContentObjs!, "NgayNhanHang"))
                ? DateTime.Parse(ExcelHepler.GetFieldValue(lineItems[i].MetadataContentObjs!, "NgayNhanHang")).ToString("dd/MM/yyyy")
                    : "";
                // Quantity is written as text, so the cell holds a string rather than a number.
                workSheet.Range[$"E{i + 2}"].Text = lineItems[i].Quantity.ToString();

                // The status enum's name (for example "Completed") is what GetNameOrderStatus
                // matches on; any name it does not list gives a blank cell.
                var orderStatus = lineItems[i].OrderStatusObj.ToString();
                workSheet.Range[$"F{i + 2}"].Text = GetNameOrderStatus(orderStatus);
            }
            workSheet.UsedRange.AutofitRows();
        }

        /// <summary>
        /// Writes one row per stored-procedure result from row 2 down. Centred style goes on the
        /// code, type and rate columns, and left style goes on the title and author columns.
        /// </summary>
        private void BuildWorkSheetBorrow(ExcelFileHandler handler, IWorksheet workSheet, List<ThongKeTiLeDatMuonResponseModel> data)
        {
            IStyle leftStyle = handler.CreateStyleTableRowLeft();
            IStyle centerStyle = handler.CreateStyleTableRowCenter();

            int offset = 2;
            for (int i = 0; i < data.Count; i++)
            {
                workSheet.Range[$"A{i + offset}"].Text = data[i].MaBienMuc;
                workSheet.Range[$"A{i + offset}"].CellStyle = centerStyle;
                workSheet.Range[$"B{i + offset}"].Text = data[i].NhanDe;
                workSheet.Range[$"B{i + offset}"].CellStyle = leftStyle;
                workSheet.Range[$"C{i + offset}"].Text = data[i].TacGia;
                workSheet.Range[$"C{i + offset}"].CellStyle = leftStyle;
                workSheet.Range[$"D{i + offset}"].Text = data[i].KieuTaiLieu;
                workSheet.Range[$"D{i + offset}"].CellStyle = centerStyle;
                // The rate is printed as stored and only a percent sign is appended, so a value of
                // 12.5 shows as "12.5%" (decimal separator per current culture); it is not
                // multiplied by 100.
                workSheet.Range[$"E{i + offset}"].Text = data[i].TiLeDatMuon.ToString() + "%";
                workSheet.Range[$"E{i + offset}"].CellStyle = centerStyle;
            }
            workSheet.UsedRange.AutofitRows();
        }

        /// <summary>
        /// Maps the three status names Undefined, Completed and Cancelled to fixed display labels.
        /// Matching is exact and case-sensitive, and every other value returns an empty string.
        /// </summary>
        public static string GetNameOrderStatus(string orderstatus)
        {
            switch (orderstatus)
            {
                case "Undefined":
                    return "Chờ thanh toán";
                case "Completed":
                    return "Đã hoàn thành";
                case "Cancelled":
                    return "Đã hủy bỏ";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Exports a single order as a borrowing slip. It looks the order up by id, returns the
        /// blank slip template when no order is found, and otherwise fills the template copy
        /// through BuildWorkSheetBorrowVote.
        /// </summary>
        public virtual async Task<MemoryStream> GetFileExcelBorrowVote(Guid applicationId, Guid orderId)
        {

            string templateFile = Path.Combine(ExcelFlowConstants.FolderPath, "TemplateBorrowVote.xlsx");
            string virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, $"Virtual_{Guid.NewGuid()}_TemplateBorrowVote.xlsx");

            // The Guid is converted to OrderId explicitly because the order service looks orders
            // up by that type.
            IOrderGroup? order = await _orderService.FindAsync(applicationId, (OrderId)orderId);
            if (order == null)
            {
                return await ExcelHepler.GetFileTemplate(ExcelFlowConstants.FolderPath, "TemplateBorrowVote.xlsx");
            }

            ExcelFileHandler? handler = null;

            try
            {
                File.Copy(templateFile, virtualFile);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();
                IWorksheet workSheet = handler.GetWorksheet(0);
                await BuildWorkSheetBorrowVote(applicationId, handler, workSheet, order);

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
        /// Fills the slip in a fixed layout. The title is in A1 and the customer block is in B6, B7
        /// and D6. Item rows start at row 10, and the signature footer is placed relative to the
        /// row after the last item. Title and province text come from system parameters stored per
        /// application.
        /// </summary>
        public virtual async Task BuildWorkSheetBorrowVote(Guid applicationId, ExcelFileHandler handler, IWorksheet workSheet, IOrderGroup order)
        {
            var centerStyle = handler.CreateStyleTableRowCenter();
            var leftStyle = handler.CreateStyleTableRowLeft();

            SysParam titleName = await _sysParamService.FindByKeyAsync(applicationId, "galrevan-BorrowVoteSetting-TitleName");
            SysParam provinceName = await _sysParamService.FindByKeyAsync(applicationId, "galrevan-BorrowVoteSetting-ProvinceName");

            var firstAddress = order.Addresses?.FirstOrDefault();
            // The card number is read from the SoThe metadata of the order's first address only.
            // If there is no address, it stays null.
            var cardNumber = firstAddress == null ? null : ExcelHepler.GetFieldValueTexts(firstAddress.MetadataContentObjs, "SoThe");
            var phoneNumber = order.Addresses?.FirstOrDefault()?.DaytimePhoneNumber;

            // Title
            workSheet.Range["A1"].Text = titleName.Value;

            // Section info
            workSheet.Range["B6"].Text = order.CustomerName ?? "";
            workSheet.Range["B6"].CellStyle.Font.Bold = true;
            workSheet.Range["B7"].Text = order.Addresses?.FirstOrDefault()?.Line1 ?? "";

            // Concatenating a null card number gives just the label, so D6 still shows the prefix
            // when no number exists.
            workSheet.Range["D6"].Text = "Số thẻ: " + cardNumber;
            IFont newFont = workSheet.Workbook.CreateFont();
            newFont.Bold = true;
            newFont.Size = 14;
            newFont.FontName = "Times New Roman";
            // len is the label's length, so the bold run covers characters len through len +
            // cardNumber.Length - 1, which is the number alone. For "12345" that is five
            // characters right after the label, and the label keeps the cell's own font.
            int len = "Số thẻ: ".Length;
            if (!string.IsNullOrEmpty(cardNumber))
            {
                workSheet.Range["D6"].RichText.SetFont(len, len + cardNumber.Length - 1, newFont);
            }

            // Table content
            var orderForms = order.OrderForms;

            // Sorting on "is Completed" puts non-completed lines first, because false sorts before
            // true. GroupBy keeps source order within each group, so First() keeps one line per
            // ItemId and prefers a line that is not yet completed.
            var items = orderForms?.SelectMany(x => x.LineItems)?.OrderBy(x => x.OrderStatusObj == OrderStatusEnum.Completed)
                .GroupBy(y => y.ItemId).Select(g => g.First()); // unique items:
            int initialRow = 10;
            foreach (var item in items!)
            {
                // Rows start at 10, so initialRow - 9 gives the sequence number: row 10 is item 1
                // and row 12 is item 3.
                workSheet.Range[$"A{initialRow}"].Text = $"{initialRow - 9}";
                workSheet.Range[$"B{initialRow}"].Text = item.ItemName;
                workSheet.Range[$"B{initialRow}"].CellStyle.WrapText = true;
                workSheet.Range[$"C{initialRow}"].Text = item.ItemId;
                // NgayMuon is parsed with the current culture and reformatted as day/month/year; a
                // missing or unreadable value leaves the cell blank.
                workSheet.Range[$"D{initialRow}"].Text = DateTime.TryParse(ExcelHepler.GetFieldValue(item.MetadataContentObjs, "NgayMuon"), out DateTime ngayMuon) ? ngayMuon.ToString("dd/MM/yyyy") : "";
                // Every row shows the same due date, the order's CustomTermEndDate. A null date
                // leaves column E empty.
                workSheet.Range[$"E{initialRow}"].Text = order.CustomTermEndDate?.ToString("dd/MM/yyyy");
                workSheet.Range[$"A{initialRow}:E{initialRow}"].BorderAround(ExcelLineStyle.Thin, Color.Black);

                // set dynamic height
                int itemLength = item.ItemName.Length;
                // The row height grows with the title length using integer division. A
                // 45-character name gives 30 + 585 / 30 = 30 + 19 = 49; names under 3 characters
                // add nothing.
                workSheet.Range[$"A{initialRow}"].RowHeight = 30 + (13 * (itemLength) / 30);

                initialRow++;
            }
            // After the loop initialRow is one past the last item, so this range is exactly the
            // item table. With 3 items it is A10:E12, and the inside and outer borders are drawn
            // once over the block.
            workSheet.Range[$"A10:E{initialRow - 1}"].BorderInside(ExcelLineStyle.Thin, Color.Black);
            workSheet.Range[$"A10:E{initialRow - 1}"].BorderAround(ExcelLineStyle.Thin, Color.Black);


            // With 3 items initialRow is 13. The reader label goes in B15 and the customer name
            // four rows lower in B19, leaving room to sign.
            workSheet.Range[$"B{initialRow + 2}"].Text = $"Bạn đọc";
            workSheet.Range[$"B{initialRow + 2}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
            workSheet.Range[$"B{initialRow + 2}"].CellStyle.Font.Bold = true;

            workSheet.Range[$"B{initialRow + 6}"].Text = order.CustomerName ?? "";
            workSheet.Range[$"B{initialRow + 6}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
            workSheet.Range[$"B{initialRow + 6}"].CellStyle.Font.Bold = true;

            // The place-and-date line uses the server's local clock at export time, not any date
            // stored on the order.
            DateTime now = DateTime.Now;

            // C:E is merged on the row just after the table (row 14 for 3 items), so the centred
            // date line spans the three right-hand columns; the librarian label below it gets its
            // own merge.
            workSheet.Range[$"C{initialRow + 1}:E{initialRow + 1}"].Merge();
            workSheet.Range[$"C{initialRow + 1}"].Text = $"{provinceName.Value}, ngày {now.Day} tháng {now.Month} năm {now.Year}";
            workSheet.Range[$"C{initialRow + 1}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
            workSheet.Range[$"C{initialRow + 1}"].CellStyle.Font.Italic = true;

            workSheet.Range[$"C{initialRow + 2}:E{initialRow + 2}"].Merge();
            workSheet.Range[$"C{initialRow + 2}"].Text = $"Thủ thư";
            workSheet.Range[$"C{initialRow + 2}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
            workSheet.Range[$"C{initialRow + 2}"].CellStyle.Font.Bold = true;
        }

        /// <summary>
        /// Exports the shopping-plan Excel sheet. It forces the query to page 1 with 999 rows, so
        /// at most 999 line items are included. It also writes those values into the caller's query
        /// model.
        /// </summary>
        public async Task<MemoryStream> GetFileExcelShoppingPlan(Guid applicationId, OrderLineItemQueryModel queryModel)
        {
            string templateFile = Path.Combine(ExcelFlowConstants.FolderPath, "TemplateShoppingPlan.xlsx");
            string virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, $"Virtual_{Guid.NewGuid()}_TemplateShoppingPlan.xlsx");

            queryModel.CurrentPage = 1;
            queryModel.PageSize = 999;
            Pagination<BaseOrderLineItemEntity>? data = await _orderLineItemRepository.GetAllAsync(applicationId, queryModel);
            // Only a null Content returns the blank template. An empty list goes on to produce a
            // copy with no rows filled.
            if (data.Content == null)
            {
                return await ExcelHepler.GetFileTemplate(ExcelFlowConstants.FolderPath, "TemplateShoppingPlan.xlsx");
            }

            ExcelFileHandler? handler = null;

            try
            {
                File.Copy(templateFile, virtualFile);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();
                IWorksheet workSheet = handler.GetWorksheet(0);
                await BuildWorkSheetShoppingPlan(applicationId, handler, workSheet, data.Content.ToList()!);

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
        /// Fills rows from row 3 down, one per line item, with left-aligned text, right-aligned
        /// dates and centred id and status. It awaits nothing, so it completes synchronously.
        /// </summary>
        private async Task BuildWorkSheetShoppingPlan(Guid applicationId, ExcelFileHandler handler, IWorksheet workSheet, List<BaseOrderLineItemEntity> lineItems)
        {
            IStyle centerStyle = handler.CreateStyleTableRowCenter();
            IStyle leftStyle = handler.CreateStyleTableRowLeft();
            IStyle rightStyle = handler.CreateStyleTableRowRight();

            int initialRow = 3;
            foreach (BaseOrderLineItemEntity item in lineItems)
            {
                workSheet.Range[$"A{initialRow}"].Text = item.ItemName ?? "";
                workSheet.Range[$"A{initialRow}"].CellStyle = leftStyle;
                workSheet.Range[$"B{initialRow}"].Text = item.CustomerName ?? "";
                workSheet.Range[$"B{initialRow}"].CellStyle = leftStyle;
                // The creation date and the NgayNhanHang metadata date are written as
                // day-month-year with dashes. A missing or unreadable received date leaves the
                // cell blank instead of failing.
                workSheet.Range[$"C{initialRow}"].Text = item.CreatedOnDate?.ToString("dd-MM-yyyy") ?? "";
                workSheet.Range[$"C{initialRow}"].CellStyle = rightStyle;
                workSheet.Range[$"D{initialRow}"].Text = DateTime.TryParse(ExcelHepler.GetFieldValue(item.MetadataContentObjs, "NgayNhanHang"), out DateTime ngayNhanHang) ? ngayNhanHang.ToString("dd-MM-yyyy") : "";
                workSheet.Range[$"D{initialRow}"].CellStyle = rightStyle;
                workSheet.Range[$"E{initialRow}"].Text = item.ItemId ?? "";
                workSheet.Range[$"E{initialRow}"].CellStyle = centerStyle;
                // Status is shown as the LibraryLineItemStatusEnum member name. Enum.GetName
                // returns null for a value with no named member, and the cell then stays empty.
                workSheet.Range[$"F{initialRow}"].Text = Enum.GetName(typeof(LibraryLineItemStatusEnum), item.Status) ?? "";
                workSheet.Range[$"F{initialRow}"].CellStyle = centerStyle;

                initialRow++;
            }
        }

        /// <summary>
        /// Word version of the shopping plan, using the same 999-row first-page query. Unlike the
        /// Excel exports, it copies the template with overwrite enabled and hands the copy to a
        /// WordFileHandler.
        /// </summary>
        public async Task<MemoryStream> GetFileWordShoppingPlan(Guid applicationId, OrderLineItemQueryModel queryModel)
        {
            string templateFile = Path.Combine(ExcelFlowConstants.FolderPath, "TemplateShoppingPlan.docx");
            string virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, $"Virtual_{Guid.NewGuid()}_TemplateShoppingPlan.docx");

            queryModel.CurrentPage = 1;
            queryModel.PageSize = 999;
            Pagination<BaseOrderLineItemEntity>? data = await _orderLineItemRepository.GetAllAsync(applicationId, queryModel);
            if (data.Content == null)
            {
                return await ExcelHepler.GetFileTemplate(ExcelFlowConstants.FolderPath, "TemplateShoppingPlan.docx");
            }

            WordFileHandler? handler = null;

            try
            {
                File.Copy(templateFile, virtualFile, true);
                handler = new WordFileHandler(virtualFile, FileMode.Open);
                // The builder replaces the template's content with a newly built table, so the
                // template's first section does not appear in the output.
                await BuildWorkSheetWordShoppingPlan(handler, data.Content.ToList()!);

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
        /// Removes the template's first section and adds a fresh one holding a single six-column
        /// table. Row 0 is a merged title, row 1 holds the headers, and rows from 2 down hold one
        /// line item each.
        /// </summary>
        private async Task BuildWorkSheetWordShoppingPlan(WordFileHandler handler, List<BaseOrderLineItemEntity> lineItems)
        {
            handler!.DefaultConfigureWord();

            var wordDocument = handler.GetDocument();
            wordDocument.Sections.RemoveAt(0);
            var section = wordDocument.AddSection() as WSection;

            // Registers a paragraph style named Default in the document. Nothing below assigns it
            // to the new paragraphs.
            var style = wordDocument.AddParagraphStyle("Default") as WParagraphStyle;
            style!.CharacterFormat.FontName = "TimesNewRoman";
            style.CharacterFormat.FontSize = 14;
            style.ParagraphFormat.BeforeSpacing = 0;
            style.ParagraphFormat.AfterSpacing = 8;
            style.ParagraphFormat.LineSpacing = 13.8f;

            var table = section!.AddTable() as WTable;

            // Two extra rows hold the title and the headers, so 4 line items give a 6-by-6 table;
            // an empty list still yields the two header rows.
            table!.ResetCells(lineItems.Count + 2, 6);
            // Merges cells 0 through 5 of row 0 so the title spans the full table width.
            table!.ApplyHorizontalMerge(0, 0, 5);

            table[0, 0].AddParagraph().AppendText("Báo cáo thống kê bổ sung").CharacterFormat.FontSize = 14;
            table[0, 0].CellFormat.VerticalAlignment = Syncfusion.DocIO.DLS.VerticalAlignment.Middle;
            table[0, 0].Paragraphs[0].ParagraphFormat.HorizontalAlignment = Syncfusion.DocIO.DLS.HorizontalAlignment.Center;

            table[1, 0].AddParagraph().AppendText("Nhan đề").CharacterFormat.FontSize = 14;
            table[1, 1].AddParagraph().AppendText("Nhà cung cấp").CharacterFormat.FontSize = 14;
            table[1, 2].AddParagraph().AppendText("Ngày đặt hàng").CharacterFormat.FontSize = 14;
            table[1, 3].AddParagraph().AppendText("Ngày nhận hàng").CharacterFormat.FontSize = 14;
            table[1, 4].AddParagraph().AppendText("Số ĐKCB").CharacterFormat.FontSize = 14;
            table[1, 5].AddParagraph().AppendText("Trạng thái").CharacterFormat.FontSize = 14;

            table.Rows[1].Height = 20f;

            // The header fill and centring are applied cell by cell across all six header columns,
            // matching the six columns created by ResetCells.
            for (int i = 0; i < 6; i++)
            {
                table[1, i].CellFormat.BackColor = Color.DarkBlue;
                table[1, i].CellFormat.VerticalAlignment = Syncfusion.DocIO.DLS.VerticalAlignment.Middle;
                table[1, i].Paragraphs[0].ParagraphFormat.HorizontalAlignment = Syncfusion.DocIO.DLS.HorizontalAlignment.Center;
            }

            // Data starts at table row 2, directly below the header row. Each cell gets a new
            // paragraph with the value in the same format as the Excel shopping plan.
            int row = 2;
            foreach (BaseOrderLineItemEntity item in lineItems)
            {
                table[row, 0].AddParagraph().AppendText($"{item.ItemName ?? ""}");
                table[row, 1].AddParagraph().AppendText($"{item.CustomerName}");
                table[row, 2].AddParagraph().AppendText($"{item.CreatedOnDate?.ToString("dd-MM-yyyy") ?? ""}");
                table[row, 3].AddParagraph().AppendText($"{(DateTime.TryParse(ExcelHepler.GetFieldValue(item.MetadataContentObjs, "NgayNhanHang"), out DateTime ngayNhanHang) ? ngayNhanHang.ToString("dd-MM-yyyy") : "")}");
                table[row, 4].AddParagraph().AppendText($"{item.ItemId ?? ""}");
                table[row, 5].AddParagraph().AppendText($"{Enum.GetName(typeof(LibraryLineItemStatusEnum), item.Status) ?? ""}");

                row++;
            }
        }
    }
}
