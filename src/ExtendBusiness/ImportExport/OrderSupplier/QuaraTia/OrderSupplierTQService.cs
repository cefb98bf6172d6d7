/*
 * Builds the borrow slip Excel workbook for one order and overrides the base order supplier
 * service's versions of both steps. GetFileExcelBorrowVote loads the order. If it is not found,
 * the method returns the bare template. Otherwise it copies the template to a uniquely named file,
 * opens it and passes the first worksheet to BuildWorkSheetBorrowVote, then returns the workbook
 * as a MemoryStream. BuildWorkSheetBorrowVote writes the borrower header, one row per distinct
 * item from row 7 down, a date and signature block under the table, and the print settings. The
 * temporary copy is deleted in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using GALREVAN.Dictionary.SystemParameters.Business;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.Framework.BackgroundProcesses.ImportExport.Model;
using GALREVAN.OrderService.Business;
using GALREVAN.OrderService.Entities.Enums;
using GALREVAN.OrderService.Entities.Interfaces;
using GALREVAN.SLibrary.DB;
using GALREVAN.SLibrary.ExcelFlow.Business;
using GALREVAN.SLibrary.ExcelFlow.Business.OrderSupplier;
using Syncfusion.Drawing;
using Syncfusion.XlsIO;
using Constants = GALREVAN.SLibrary.ExcelFlow.Business.Constants;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.OrderSupplier.QuaraTia;


public class OrderSupplierTQService : GALREVAN.SLibrary.ExcelFlow.Business.OrderSupplier.OrderSupplierService
{
    private readonly SLibraryDbContext _dbContext;
    private readonly IOrderLineItemRepository _orderLineItemRepository;
    private readonly GALREVAN.OrderService.Business.IOrderService _orderService;
    private string _folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile");
    private readonly ISysParamService _sysParamService;

    /// <summary>
    /// Passes every dependency to the base constructor and also keeps its own references for the
    /// overrides.
    /// </summary>
    public OrderSupplierTQService(
        SLibraryDbContext dbContext,
        IOrderLineItemRepository orderLineItemRepository,
        GALREVAN.OrderService.Business.IOrderService orderService, ISysParamService sysParamService

    ) : base(dbContext, orderLineItemRepository, orderService, sysParamService)
    {
        _dbContext = dbContext;
        _orderLineItemRepository = orderLineItemRepository;
        _orderService = orderService;
        _sysParamService = sysParamService;
    }


    public override async Task<MemoryStream> GetFileExcelBorrowVote(Guid applicationId, Guid orderId)
    {
        var templateFile = Path.Combine(Constants.ExcelFlowConstants.FolderPath, "TemplateBorrowVoteTQ.xlsx");
        var virtualFile = Path.Combine(Constants.ExcelFlowConstants.FolderPath, $"Virtual_{Guid.NewGuid()}_TemplateBorrowVoteTQ.xlsx");
        var order = await _orderService.FindAsync(applicationId, orderId);
        // An unknown order returns the unfilled template instead of raising an error.
        if (order == null)
        {
            return await ExcelHepler.GetFileTemplate(Constants.ExcelFlowConstants.FolderPath, "TemplateBorrowVoteTQ.xlsx");
        }

        // Declared outside the try so the finally block can reach it. It is still null if
        // File.Copy or the constructor throws, and the null-conditional Dispose allows for that.
        ExcelFileHandler handler = null;
        try
        {
            // Works on a copy so the template is never modified; each call's copy has a name of
            // its own, so two concurrent calls do not collide.
            File.Copy(templateFile, virtualFile);
            handler = new ExcelFileHandler(virtualFile);
            handler.DefaultConfigureExcel();
            var workSheet = handler.GetWorksheet(0);
            await BuildWorkSheetBorrowVote(applicationId, handler, workSheet, order);
            return await Task.FromResult(handler.SaveMemoryStream());
        }
        catch (Exception ex)
        {
            // Every failure, including a missing template, surfaces as ArgumentException with the
            // original as inner exception.
            throw new ArgumentException(ex.Message, ex);
        }
        finally
        {
            // Dispose runs before the delete so the handler is finished with the copy before it is
            // removed. File.Delete does not throw when the copy was never created.
            handler?.Dispose();
            File.Delete(virtualFile);
        }
    }


    /// <summary>
    /// Writes into fixed cells (B3, D3, A4, B4 and rows from 7 down), so these addresses only fit
    /// the template's layout. The handler must be the one that owns workSheet, because the row
    /// styles are created on it.
    /// </summary>
    public override async Task BuildWorkSheetBorrowVote(Guid applicationId, ExcelFileHandler handler,
        IWorksheet workSheet, IOrderGroup order)
    {
        handler.CreateStyleTableRowCenter();
        handler.CreateStyleTableRowLeft();
        var sysParamTitleName =
            await _sysParamService.FindByKeyAsync(applicationId, "galrevan-BorrowVoteSetting-TitleName");
        var sysParamProvince =
            await _sysParamService.FindByKeyAsync(applicationId, "galrevan-BorrowVoteSetting-ProvinceName");
        // The card number and the phone come from the first address only. A null Addresses list
        // passes null to the helper and leaves phone null, with no exception here.
        var cardNo = ExcelHepler.GetFieldValueTexts(order.Addresses?.FirstOrDefault()?.MetadataContentObjs, "SoThe");
        var phone = order.Addresses?.FirstOrDefault()?.DaytimePhoneNumber;

        workSheet.Range["B3"].Text = order.CustomerName ?? "";
        workSheet.Range["B3"].CellStyle.Font.Bold = true;
        workSheet.Range["A4"].Text = "Địa chỉ: ";
        workSheet.Range["B4"].Text = order.Addresses?.FirstOrDefault()?.Line1 ?? "";
        workSheet.Range["D3"].Text = $"Số thẻ: {cardNo}";
        IFont numberFont = workSheet.Workbook.CreateFont();
        numberFont.Bold = true;
        numberFont.Size = 14;
        numberFont.FontName = "Times New Roman";
        // Sorting on whether a line is AC04 puts non-AC04 lines first, because false orders before
        // true. GroupBy keeps that order, and First picks one line per ItemId. For example, an
        // item with one AC04 line and one other line keeps the other line. Groups follow the order
        // in which their first line appears after sorting.
        var items = order.OrderForms?.SelectMany(x => x.LineItems)?.OrderBy(x =>
                x.OrderStatusObj ==
                OrderStatusEnum
                    .AC04)
            .GroupBy(y => y.ItemId)
            .Select(g => g.First());
        workSheet.Columns[0].ColumnWidth += 1;
        // Data starts at row 7, and column A shows currentRow - 6 as the row number, so row 7 is
        // 1. For example, three items fill rows 7 to 9 and leave currentRow at 10.
        var currentRow = 7;
        foreach (var item in items ?? Enumerable.Empty<ILineItem>())
        {
            workSheet.Range[$"A{currentRow}:E{currentRow}"].RowHeight = 40;
            workSheet.Range[$"A{currentRow}"].Text = $"{currentRow - 6}";
            workSheet.Range[$"A{currentRow}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
            workSheet.Range[$"A{currentRow}"].CellStyle.VerticalAlignment = ExcelVAlign.VAlignCenter;
            workSheet.Range[$"B{currentRow}"].Text = item.ItemName;
            workSheet.Range[$"B{currentRow}"].CellStyle.WrapText = true;
            workSheet.Range[$"B{currentRow}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
            workSheet.Range[$"B{currentRow}"].CellStyle.VerticalAlignment = ExcelVAlign.VAlignCenter;
            workSheet.Range[$"C{currentRow}"].Text = item.ItemId;
            workSheet.Range[$"C{currentRow}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
            workSheet.Range[$"C{currentRow}"].CellStyle.VerticalAlignment = ExcelVAlign.VAlignCenter;
            // A missing or unparsable loan date leaves the cell empty.
            workSheet.Range[$"D{currentRow}"].Text = DateTime.TryParse(ExcelHepler.GetFieldValue(item.MetadataContentObjs, "NgayMuon"), out var ngayMuon) ? ngayMuon.ToString("dd/MM/yyyy") : "";
            workSheet.Range[$"D{currentRow}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
            workSheet.Range[$"D{currentRow}"].CellStyle.VerticalAlignment = ExcelVAlign.VAlignCenter;
            // Every row shows the same order-level end date. A null date sets the cell text to
            // null.
            workSheet.Range[$"E{currentRow}"].Text = order.CustomTermEndDate?.ToString("dd/MM/yyyy");
            workSheet.Range[$"E{currentRow}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
            workSheet.Range[$"E{currentRow}"].CellStyle.VerticalAlignment = ExcelVAlign.VAlignCenter;
            // Each row gets its own outline here. The lines between cells are added once after the
            // loop.
            workSheet.Range[$"A{currentRow}:E{currentRow}"].BorderAround(ExcelLineStyle.Thin, Color.Black);
            workSheet.Range[$"A{currentRow}:E{currentRow}"].CellStyle.Font.Size = 10;
            currentRow++;
        }

        // currentRow - 1 is the last data row. With three items this range is A7:E9.
        workSheet.Range[$"A7:E{currentRow - 1}"].BorderInside(ExcelLineStyle.Thin, Color.Black);
        workSheet.Range[$"A7:E{currentRow - 1}"].BorderAround(ExcelLineStyle.Thin, Color.Black);


        // One page wide, with FitToPagesTall set to 0 so the height is not held to a page count.
        workSheet.PageSetup.CenterHorizontally = true;
        workSheet.PageSetup.CenterVertically = true;
        workSheet.PageSetup.FitToPagesWide = 1;
        workSheet.PageSetup.FitToPagesTall = 0;
        workSheet.PageSetup.LeftMargin = 0.25;
        workSheet.PageSetup.RightMargin = 0.25;
        workSheet.PageSetup.TopMargin = 0.25;
        workSheet.PageSetup.BottomMargin = 0.25;

        // The signature block sits under the table. With three items (currentRow 10), the date is
        // in merged C10:E10, the three titles are in row 11 and the customer name is in B15, which
        // leaves rows 12 to 14 for signing.
        workSheet.Range[$"B{currentRow + 1}"].Text = $"Người mượn sách";
        workSheet.Range[$"B{currentRow + 1}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
        workSheet.Range[$"B{currentRow + 1}"].CellStyle.Font.Bold = true;

        workSheet.Range[$"B{currentRow + 5}"].Text = $"{order.CustomerName ?? ""}";
        workSheet.Range[$"B{currentRow + 5}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
        workSheet.Range[$"B{currentRow + 5}"].CellStyle.Font.Bold = true;
        var dateNow = DateTime.Now;
        workSheet.Range[$"C{currentRow}:E{currentRow}"].Merge();
        workSheet.Range[$"C{currentRow}"].Text = $"ngày {dateNow.Day} tháng {dateNow.Month} năm {dateNow.Year}";
        workSheet.Range[$"C{currentRow}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
        workSheet.Range[$"C{currentRow}"].CellStyle.Font.Italic = true;

        workSheet.Range[$"C{currentRow + 1}"].Text = $"Người cho mượn";
        workSheet.Range[$"C{currentRow + 1}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
        workSheet.Range[$"C{currentRow + 1}"].CellStyle.Font.Bold = true;

        workSheet.Range[$"D{currentRow + 1}:E{currentRow + 1}"].Merge();
        workSheet.Range[$"D{currentRow + 1}"].Text = $"Người nhận trả";
        workSheet.Range[$"D{currentRow + 1}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
        workSheet.Range[$"D{currentRow + 1}"].CellStyle.Font.Bold = true;



        // lastRow is the last data row. When the table runs past row 17, a page break is added
        // before row 18. For example, 11 items end at row 17 and get no break, while 12 items end
        // at row 18 and move that row to a second page.
        var lastRow = currentRow - 1;
        var rowToPageBreak = 17;

        if (lastRow > rowToPageBreak)
        {
            workSheet.HPageBreaks.Add(workSheet.Range[$"A{rowToPageBreak + 1}"]);
        }

        // Runs after everything else, so CenterVertically ends up false, overriding the earlier
        // true.
        workSheet.PageSetup.FitToPagesWide = 1;
        workSheet.PageSetup.CenterVertically = false;
    }
}
