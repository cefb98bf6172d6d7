/*
 * Builds a printable borrow-slip workbook for one order. A uniquely named copy of the template is
 * opened and its first worksheet is filled: customer header, one row per distinct item, dated
 * signature footer and print setup. The result is returned as a memory stream, and the copy is
 * then deleted. When the order lookup returns null, the unfilled template is returned instead and
 * no copy is made. The header styles must exist on the handler before any rows are written.
 */
using GALREVAN.Dictionary.SystemParameters.Business;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.OrderService.Business;
using GALREVAN.OrderService.Entities.Enums;
using GALREVAN.OrderService.Entities.Interfaces;
using GALREVAN.SLibrary.ExcelFlow.Business.Constants;
using GALREVAN.SLibrary.ExcelFlow.Business.OrderSupplier;
using Syncfusion.XlsIO;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Color = Syncfusion.Drawing.Color;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.OrderSupplier.TuyenQuang
{
    /// <summary>
    /// Overrides the base service's borrow-slip export for this layout. It needs the same
    /// dependencies as the base.
    /// </summary>
    public class OrderSupplierTQService : OrderSupplierService
    {
        private readonly GALREVAN.SLibrary.DB.SLibraryDbContext _dbContext;
        private readonly IOrderLineItemRepository _orderLineItemRepository;
        private readonly OrderService.Business.IOrderService _orderService;
        private readonly ISysParamService _sysParamService;
        private string _folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile");

        /// <summary>
        /// Hands every dependency to the base and keeps its own references for the overrides below.
        /// </summary>
        public OrderSupplierTQService(GALREVAN.SLibrary.DB.SLibraryDbContext dbContext, 
            IOrderLineItemRepository orderLineItemRepository, OrderService.Business.IOrderService orderService,
            ISysParamService sysParamService)
            : base(dbContext, orderLineItemRepository, orderService, sysParamService)
        {
            _dbContext = dbContext;
            _orderLineItemRepository = orderLineItemRepository;
            _orderService = orderService;
            _sysParamService = sysParamService;
        }

        /// <summary>
        /// Phiếu mượn khác QN
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public override async Task<MemoryStream> GetFileExcelBorrowVote(Guid applicationId, Guid orderId)
        {
            var templateFile = Path.Combine(ExcelFlowConstants.FolderPath, "TemplateBorrowVoteTQ.xlsx");
            // The copy has a name of its own per request, so overlapping requests do not collide.
            var virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, $"Virtual_{Guid.NewGuid()}_TemplateBorrowVoteTQ.xlsx");
            // The order is loaded before any file work, so a missing order returns early without
            // ever creating the copy.
            var order = await _orderService.FindAsync(applicationId, orderId);
            if (order == null)
            {
                return await ExcelHepler.GetFileTemplate(ExcelFlowConstants.FolderPath, "TemplateBorrowVoteTQ.xlsx");
            }
            // Declared outside the try so that the finally block can dispose it. It stays null if
            // the copy or the open throws.
            ExcelFileHandler handler = null;
            try
            {
                // File.Copy throws when the destination already exists. The per-request name
                // avoids that, and the template itself is never opened for writing.
                File.Copy(templateFile, virtualFile);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();
                var workSheet = handler.GetWorksheet(0);
                //Case chứng từ cho mượn
                await BuildWorkSheetBorrowVote(applicationId, handler, workSheet, order);

                // The stream is produced here, before the finally block disposes the handler and
                // deletes the copy it was read from.
                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Every failure, including file errors, reaches the caller as an
                // ArgumentException that keeps the original as its inner exception.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                // Disposing first means the copy is no longer held open when it is deleted.
                handler?.Dispose();
                File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// Fills an already opened worksheet. The header goes in rows 3 and 4, item rows start at
        /// row 7, and the footer is placed relative to wherever the item rows end.
        /// </summary>
        public override async Task BuildWorkSheetBorrowVote(Guid applicationId, ExcelFileHandler handler, IWorksheet workSheet, IOrderGroup order)
        {

            //Style
            handler.CreateStyleTableRowCenter();
            handler.CreateStyleTableRowLeft();

            //Lấy các tham số chung
            var titleName = await _sysParamService.FindByKeyAsync(applicationId, "galrevan-BorrowVoteSetting-TitleName");
            // The province parameter's Value becomes the place name in the footer's date line.
            var provinceName = await _sysParamService.FindByKeyAsync(applicationId, "galrevan-BorrowVoteSetting-ProvinceName");

            //Lay so the
            var cardNumber = order?.Addresses?.FirstOrDefault()
                ?.MetadataContentObjs.GetFieldValueTexts("SoThe");
            var customerPhone = order?.Addresses?.FirstOrDefault()?.DaytimePhoneNumber;

            //Header
            workSheet.Range["B3"].Text = order.CustomerName ?? "";
            workSheet.Range["B3"].CellStyle.Font.Bold = true;

            workSheet.Range["A4"].Text = "Địa chỉ: ";

            workSheet.Range["B4"].Text = order?.Addresses?.FirstOrDefault()?.Line1 ?? "";

            workSheet.Range["D3"].Text = $"Số thẻ: {cardNumber}";

            var fontHeader = workSheet.Workbook.CreateFont();
            fontHeader.Bold = true;
            fontHeader.Size = 14;
            fontHeader.FontName = "Times New Roman";
            // The bold 14pt font covers only the characters after the label. For a card number of
            // 6 characters it spans indexes 8 to 13, the end index being inclusive; with no card
            // number there is nothing to set it on.
            var lengthHeader = $"Số thẻ: ".Length;
            // Stays valid when cardNumber is null, because the interpolation above prints nothing
            // for it.
            if (!string.IsNullOrEmpty(cardNumber))
                workSheet.Range["D3"].RichText.SetFont(lengthHeader, lengthHeader + cardNumber.Length - 1,
                    fontHeader);

            // Flattens line items across every order form into one sequence.
            var items = order.OrderForms?.SelectMany(x => x.LineItems);
            // Ordering by the bool puts non-cancelled lines (false) before cancelled ones (true).
            // GroupBy then keeps first-seen order, so each item appears once and shows a
            // non-cancelled line when it has one. Example: item X with a cancelled line and an
            // active line yields the active line.
            var itemsGroup = items?.OrderBy(x => x.OrderStatusObj == OrderStatusEnum.Cancel).GroupBy(y => y.ItemId)
                .Select(g => g.First());

            workSheet.Columns[0].ColumnWidth += 1;
            // The first item goes in row 7 and is numbered 7 - 6 = 1. Each later row counts up
            // from there.
            var rowIndex = 7;
            foreach (var item in itemsGroup)
            {
                // Sets a 40-point height on every item row so wrapped names in column B fit.
                workSheet.Range[$"A{rowIndex}:E{rowIndex}"].RowHeight = 40;

                workSheet.Range[$"A{rowIndex}"].Text = $"{rowIndex - 6}";
                workSheet.Range[$"A{rowIndex}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
                workSheet.Range[$"A{rowIndex}"].CellStyle.VerticalAlignment = ExcelVAlign.VAlignCenter;

                workSheet.Range[$"B{rowIndex}"].Text = item.ItemName;
                workSheet.Range[$"B{rowIndex}"].CellStyle.WrapText = true;
                workSheet.Range[$"B{rowIndex}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
                workSheet.Range[$"B{rowIndex}"].CellStyle.VerticalAlignment = ExcelVAlign.VAlignCenter;

                workSheet.Range[$"C{rowIndex}"].Text = item.ItemId;
                workSheet.Range[$"C{rowIndex}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
                workSheet.Range[$"C{rowIndex}"].CellStyle.VerticalAlignment = ExcelVAlign.VAlignCenter;

                // A missing or unparsable borrow date leaves the cell empty. The result is printed
                // as day/month/year whatever format was stored.
                workSheet.Range[$"D{rowIndex}"].Text = DateTime.TryParse(item.MetadataContentObjs.GetFieldValue("NgayMuon"), out var ngayMuon) ? ngayMuon.ToString("dd/MM/yyyy") : "";
                workSheet.Range[$"D{rowIndex}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
                workSheet.Range[$"D{rowIndex}"].CellStyle.VerticalAlignment = ExcelVAlign.VAlignCenter;

                // The end date belongs to the order, not the item, so every row shows the same
                // value. It is left empty when the order has none.
                workSheet.Range[$"E{rowIndex}"].Text = order.CustomTermEndDate?.ToString("dd/MM/yyyy");
                workSheet.Range[$"E{rowIndex}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
                workSheet.Range[$"E{rowIndex}"].CellStyle.VerticalAlignment = ExcelVAlign.VAlignCenter;

                workSheet.Range[$"A{rowIndex}:E{rowIndex}"].BorderAround(ExcelLineStyle.Thin, Color.Black);
                workSheet.Range[$"A{rowIndex}:E{rowIndex}"].CellStyle.Font.Size = 10;
                rowIndex++;
            }

            // After the loop, rowIndex is one past the last item row. With 3 items, rows 7 to 9
            // are filled, rowIndex is 10, and the grid covers A7:E9.
            workSheet.Range[$"A7:E{rowIndex - 1}"].BorderInside(ExcelLineStyle.Thin, Color.Black);
            workSheet.Range[$"A7:E{rowIndex - 1}"].BorderAround(ExcelLineStyle.Thin, Color.Black);

            //Footer
            workSheet.PageSetup.CenterHorizontally = true;
            workSheet.PageSetup.CenterVertically = true;
            // With FitToPagesTall set to 0, Excel scales only the width to one page and lets the
            // height run over as many pages as needed.
            workSheet.PageSetup.FitToPagesWide = 1;            // Quan trọng: căn theo chiều ngang
            workSheet.PageSetup.FitToPagesTall = 0;
            workSheet.PageSetup.LeftMargin = 0.25;
            workSheet.PageSetup.RightMargin = 0.25;
            workSheet.PageSetup.TopMargin = 0.25;
            workSheet.PageSetup.BottomMargin = 0.25;
            // The footer sits just under the table. With 3 items, the date line is on row 10, the
            // signature labels on row 11, and the customer name on row 15, leaving rows 12 to 14
            // for signatures.
            workSheet.Range[$"B{rowIndex + 1}"].Text = $"Người mượn sách";
            workSheet.Range[$"B{rowIndex + 1}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
            workSheet.Range[$"B{rowIndex + 1}"].CellStyle.Font.Bold = true;


            workSheet.Range[$"B{rowIndex + 5}"].Text = $"{order.CustomerName ?? ""}";
            workSheet.Range[$"B{rowIndex + 5}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
            workSheet.Range[$"B{rowIndex + 5}"].CellStyle.Font.Bold = true;


            // Uses the server's local date at the time the sheet is built, not a date stored on
            // the order.
            var dt = DateTime.Now;
            // C to E is merged so the date line centres across the three right-hand columns.
            workSheet.Range[$"C{rowIndex}:E{rowIndex}"].Merge();
            workSheet.Range[$"C{rowIndex}"].Text = $"{provinceName.Value}, ngày {dt.Day} tháng {dt.Month} năm {dt.Year}";
            workSheet.Range[$"C{rowIndex}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
            workSheet.Range[$"C{rowIndex}"].CellStyle.Font.Italic = true;

            workSheet.Range[$"C{rowIndex + 1}"].Text = $"Người cho mượn";
            workSheet.Range[$"C{rowIndex + 1}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
            workSheet.Range[$"C{rowIndex + 1}"].CellStyle.Font.Bold = true;

            // D and E are merged so this label centres over both columns, beside the one in column
            // C.
            workSheet.Range[$"D{rowIndex + 1}:E{rowIndex + 1}"].Merge();
            workSheet.Range[$"D{rowIndex + 1}"].Text = $"Người nhận trả";
            workSheet.Range[$"D{rowIndex + 1}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
            workSheet.Range[$"D{rowIndex + 1}"].CellStyle.Font.Bold = true;

            // lastRow is the final item row. It exceeds 17 once there are more than 11 items: for
            // example, 12 items end on row 18, so a break goes above row 18 and the first page
            // ends at row 17.
            var lastRow = rowIndex - 1;
            var rowToPageBreak = 17;
            if (lastRow > rowToPageBreak)
            {
                workSheet.HPageBreaks.Add(workSheet.Range[$"A{rowToPageBreak + 1}"]);
            }
            workSheet.PageSetup.FitToPagesWide = 1;            // Quan trọng: căn theo chiều ngang
            // This overrides the vertical centering switched on earlier, so only horizontal
            // centering stays in effect.
            workSheet.PageSetup.CenterVertically = false;       // Không căn giữa dọc
        }
    }
}
