/*
 * Seeds the stock, borrowing and catalogue data once per class, then downloads each export route's
 * workbook and compares cells of its first sheet with rows worked out from that seed. Most tests
 * fetch a route once and also twice at the same time through Twice, and check all three sheets
 * alike. ManyVouchers is a second application id holding over a thousand vouchers and moves per
 * type, so filters and listings are checked past the first 999 entries. A fresh random application
 * id, under which nothing is seeded, checks that the bare template file comes back.
 */
using System.Net.Http.Json;
using ClosedXML.Excel;
using GALREVAN.BaseContact.Business.ResPartners;
using GALREVAN.BaseService.Entities;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Identity.DB.Entities;
using GALREVAN.OrderService.Entities;
using GALREVAN.OrderService.Entities.Enums;
using GALREVAN.SLibrary.DB;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using Microsoft.Extensions.DependencyInjection;

namespace SLibrary.Tests;

/// <summary>
/// Statistics and stock exports: each route's workbook holds the rows of the data seeded here.
/// </summary>
public class StatisticExportTests : IClassFixture<SLibraryFactory>, IAsyncLifetime
{
    /// <summary>
    /// Static so that the id seeded by the first test instance is the one every later instance asks
    /// for; the export voucher with the two lines.
    /// </summary>
    private static readonly Guid ExportVoucherId = Guid.NewGuid();
    /// <summary>
    /// Id of the book-export-minutes node requested by the minutes detail route.
    /// </summary>
    private static readonly Guid MinutesId = Guid.NewGuid();
    /// <summary>
    /// Used as an application id, not an entity id, so its bulk data never mixes with the main
    /// application's rows.
    /// </summary>
    private static readonly Guid ManyVouchers = Guid.NewGuid();
    private readonly SLibraryFactory _factory;

    public StatisticExportTests(SLibraryFactory factory)
    {
        _factory = factory;
    }

    /// <summary>
    /// Nothing to undo per test; the factory drops its database when it is disposed.
    /// </summary>
    public Task DisposeAsync() => Task.CompletedTask;

    /// <summary>
    /// Seeds once per class: stock vouchers, lines and moves; a book-export minutes; two records (one with two
    /// copies, both lent in one borrow order of card SV001, with a deposit and a fine) and a second card SV002;
    /// in application ManyVouchers, 1000 vouchers of each type in 2025 and one of each in 2020, and 1000 export moves
    /// before one import move.
    /// </summary>
    public async Task InitializeAsync()
    {
        using var scope = _factory.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<SLibraryDbContext>();
        // InitializeAsync runs before every test of the class, so any existing voucher means the
        // seed is already there.
        if (db.StockInventories.Any())
        {
            return;
        }
        var app = _factory.ApplicationId;
        // Main application vouchers: an approved import on 5 Mar at 10:00, a draft import on 1
        // Apr, and an approved export. The 10:00 time lets the from-date test show that the whole
        // start day is kept.
        db.StockInventories.AddRange(
            new StockInventory { Id = Guid.NewGuid(), ApplicationId = app, VoucherType = "stock-import", Name = "phiếu nhập 1", VoucherDate = new DateTime(2025, 3, 5, 10, 0, 0), LocationDestName = "Kho A", AccoungtingObjectName = "NXB Giáo dục", StateObj = StockStateEnum.Approved },
            new StockInventory { Id = Guid.NewGuid(), ApplicationId = app, VoucherType = "stock-import", Name = "phiếu nhập 2", VoucherDate = new DateTime(2025, 4, 1), LocationDestName = "Kho B", AccoungtingObjectName = "Tặng", StateObj = StockStateEnum.Draft },
            new StockInventory { Id = ExportVoucherId, ApplicationId = app, VoucherType = "stock-export", Name = "phiếu xuất 1", VoucherDate = new DateTime(2025, 3, 20), LocationSrcName = "Kho A", LocationDestName = "Kho C", AccoungtingObjectName = "Thư viện huyện", Origin = "Điều chuyển", StateObj = StockStateEnum.Approved });
        // For each type, 1000 vouchers hourly from 1 Jan 2025, then one from June 2020 added after
        // them. A filter that only looked at the first 999 vouchers of a type would miss the 2020
        // one.
        foreach (var type in new[] { "stock-import", "stock-export" })
        {
            db.StockInventories.AddRange(Enumerable.Range(0, 1000).Select(i => new StockInventory { Id = Guid.NewGuid(), ApplicationId = ManyVouchers, VoucherType = type, Name = $"{type} {i}", VoucherDate = new DateTime(2025, 1, 1).AddHours(i) }));
            db.StockInventories.Add(new StockInventory { Id = Guid.NewGuid(), ApplicationId = ManyVouchers, VoucherType = type, Name = $"{type} 2020", VoucherDate = new DateTime(2020, 6, 15) });
        }
        // 1000 export moves come before the only import move, PN999 (1 Jun 2025), so the import
        // list has to look past them.
        db.StockMoves.AddRange(Enumerable.Range(0, 1000).Select(i => new StockMoveEntity { Id = Guid.NewGuid(), ApplicationId = ManyVouchers, ReferenceType = "stock-export", Reference = $"PX{i}", Date = new DateTime(2025, 1, 1).AddHours(i) }));
        db.StockMoves.Add(new StockMoveEntity { Id = Guid.NewGuid(), ApplicationId = ManyVouchers, ReferenceType = "stock-import", Reference = "PN999", Date = new DateTime(2025, 6, 1), ProductQty = 1 });
        // TL001 carries a voucher date and an ArchiveTypeId display text; TL002 carries no
        // metadata, so those two columns stay blank for it in the lines export.
        db.StockInventoryLines.AddRange(
            new StockInventoryLine { Id = Guid.NewGuid(), ApplicationId = app, StockInventoryId = ExportVoucherId, ObjectCode = "TL001", ObjectName = "Toán 6", PackageName = "Hộp", Unit = "cuốn", ProductQuantity = 3, MetadataContentObjs = [Meta("VoucherDate", "20/03/2025"), Meta("ArchiveTypeId", "x", "Sách")] },
            new StockInventoryLine { Id = Guid.NewGuid(), ApplicationId = app, StockInventoryId = ExportVoucherId, ObjectCode = "TL002", ObjectName = "Văn 6", PackageName = "Gói", Unit = "cuốn", ProductQuantity = 2 });
        // PN002 (1 Apr) is added before PN001 (5 Mar), so the import list must sort by date
        // itself. The export move PX001 must not appear in that list.
        db.StockMoves.AddRange(
            new StockMoveEntity { Id = Guid.NewGuid(), ApplicationId = app, ReferenceType = "stock-import", Reference = "PN002", Date = new DateTime(2025, 4, 1), LocationDestName = "Kho B", ObjectCode = "TL002", ObjectName = "Văn 6", ProductQty = 4, Unit = "cuốn" },
            new StockMoveEntity { Id = Guid.NewGuid(), ApplicationId = app, ReferenceType = "stock-import", Reference = "PN001", Date = new DateTime(2025, 3, 5), LocationDestName = "Kho A", ObjectCode = "TL001", ObjectName = "Toán 6", ProductQty = 10, Unit = "cuốn" },
            new StockMoveEntity { Id = Guid.NewGuid(), ApplicationId = app, ReferenceType = "stock-export", Reference = "PX001", Date = new DateTime(2025, 3, 20), ObjectCode = "TL001", ProductQty = 3 });

        var archiveType = Guid.NewGuid();
        var user = Guid.NewGuid();
        var form = Guid.NewGuid();
        // Category SACH is the archive type of both records and both copies; its Name is what the
        // type columns show.
        db.BaseCategories.Add(new BaseCategoryEntity { Id = archiveType, ApplicationId = app, Type = "filenet-archive-type", Code = "SACH", Name = "Sách" });
        // The user behind card SV001 and the borrow order; GroupName feeds the reader-group column
        // of the loans-by-reader sheet.
        db.IdmUsers.Add(new IdmUser { Id = user, ApplicationId = app, UserName = "ttb", Name = "Trần Thị B", GroupId = Guid.NewGuid(), GroupName = "Học sinh" });
        // Both cards are created on 1 Feb (08:00 and 17:00), giving the reader-count row
        // "2025-02-01|2". SV002 has no user and no loans, so it is the only card in the
        // not-circulated list.
        db.ResPartners.AddRange(
            new ResPartnerEntity { Id = Guid.NewGuid(), ApplicationId = app, Type = "reader-card", Code = "SV001", Name = "Trần Thị B", UserId = user, CreatedOnDate = new DateTime(2025, 2, 1, 8, 0, 0), MetadataContentObjs = [Meta("Gender", "0"), Meta("Birthday", "2000-05-06T00:00:00.000Z")] },
            new ResPartnerEntity { Id = Guid.NewGuid(), ApplicationId = app, Type = "reader-card", Code = "SV002", Name = "Lê Văn C", CreatedOnDate = new DateTime(2025, 2, 1, 17, 0, 0) });
        // One borrow order for the SV001 user, due 15 Mar and not returned, with one line item for
        // each copy code (quantity 1 each).
        db.OrderGroups.Add(new OrderGroupEntity
        {
            Id = Guid.NewGuid(), ApplicationId = app, Type = "borrow", OrderNumber = "PM001", CustomerId = user.ToString(), CustomerName = "Trần Thị B",
            CustomTermEndDate = new DateTime(2025, 3, 15), StatusEnumObj = OrderStatusEnum.NotReturned, CreatedOnDate = new DateTime(2025, 3, 1),
            MetadataContentObjs = [Meta("SoThe", "SV001", "SV001"), Meta("NgayMuon", "2025-03-01T09:00:00.000Z")],
            OrderForms = [new OrderFormEntity { Id = form, Name = "borrow", LineItems = new[] { "DKCB001", "DKCB002" }.Select(code => new BaseOrderLineItemEntity { Id = Guid.NewGuid(), ApplicationId = app, ItemId = code, ItemName = "Toán học", Quantity = 1, OrderStatusObj = OrderStatusEnum.NotReturned }).ToList() }]
        });
        // Both payments belong to the borrow form, one typed deposit (20000) and one fine (5000);
        // they form the single row of the deposit-or-fine report.
        db.OrderPayments.AddRange(
            new BaseOrderFormPaymentEntity { Id = Guid.NewGuid(), ApplicationId = app, OrderFormId = form, CustomerName = "Trần Thị B", Amount = 20000, CreatedOnDate = new DateTime(2025, 3, 1), MetadataContentObjs = [Meta("Type", "deposit")] },
            new BaseOrderFormPaymentEntity { Id = Guid.NewGuid(), ApplicationId = app, OrderFormId = form, CustomerName = "Trần Thị B", Amount = 5000, CreatedOnDate = new DateTime(2025, 3, 1), MetadataContentObjs = [Meta("Type", "fine")] });
        // Saved before the nodes, so the category and user exist when records and copies are saved
        // through the node service.
        await db.SaveChangesAsync();

        // Fixed so the two copies can name this record as their parent.
        var record = Guid.NewGuid();
        // Content metadata defaults to an empty list when none is given.
        NodeEntity Node(string type, string code, string name, DateTime created, List<MetaField> meta, List<MetaField> content = null, Guid? id = null, Guid? parent = null) =>
            new() { Id = id ?? Guid.NewGuid(), ParentId = parent, Type = type, Code = code, Name = name, CreatedOnDate = created, MetadataObj = meta, MetadataContentObj = content ?? [] };
        // Both copies get this same list: store Kho A and the SACH category as archive type.
        var copyMeta = new List<MetaField> { Meta("852b", "Kho A"), Meta("952y", archiveType.ToString()) };
        // BM001 carries author, place, publisher and year, which the per-copy tracking report
        // repeats on each copy row. BM002 has no copies and is lent nowhere, so it is the
        // not-circulated record. The copies' 020c prices are 50000 and 60000. The minutes node
        // keeps its inventory details as a JSON string.
        await scope.ServiceProvider.GetRequiredService<INodeService>().SaveAsync(app, new[]
        {
            Node("filenet-record", "BM001", "Toán học", new DateTime(2025, 1, 5), [Meta("ArchiveTypeId", archiveType.ToString(), "Sách")],
                [Meta("100a", "Nguyễn Văn A"), Meta("260a", "Hà Nội"), Meta("260b", "NXB Giáo dục"), Meta("260c", "2020")], record),
            Node("filenet-record", "BM002", "Lịch sử", new DateTime(2025, 1, 6), [Meta("ArchiveTypeId", archiveType.ToString(), "Sách")]),
            Node("variant", "DKCB001", "Toán học", new DateTime(2025, 1, 10), copyMeta, [Meta("020c", "50000")], parent: record),
            Node("variant", "DKCB002", "Toán học", new DateTime(2025, 1, 11), copyMeta, [Meta("020c", "60000")], parent: record),
            Node("book-export-minutes", "BB001", "Biên bản xuất 1", new DateTime(2025, 5, 9),
                [Meta("AccountingObjectName", "Trường A"), Meta("StartTime", "2025-05-02"), Meta("EndTime", "2025-05-09"),
                 Meta("Inventorydetails", """[{"objectName":"Toán 6","locationDestName":"Kho A","packageName":"Hộp","unit":"cuốn","productQty":7}]""")], id: MinutesId)
        }, false, new RequestUser());
    }

    /// <summary>
    /// The display text is optional and left null unless given.
    /// </summary>
    private static MetaField Meta(string name, string value, string text = null) => new() { FieldName = name, FieldValues = value, FieldValueTexts = text };

    /// <summary>Calls the route (POST with the body as JSON when given) and returns the workbook's first sheet.</summary>
    private async Task<IXLWorksheet> Sheet(string route, object body = null, Guid? applicationId = null)
    {
        // A new client per call with a random X-User-Id header, so concurrent calls do not share
        // one client.
        var client = _factory.CreateClient();
        client.DefaultRequestHeaders.Add("X-User-Id", Guid.NewGuid().ToString());
        var url = $"/api/{applicationId ?? _factory.ApplicationId}/{route}";
        // GET when there is no body, otherwise POST with the body as JSON.
        var response = body == null ? await client.GetAsync(url) : await client.PostAsync(url, JsonContent.Create(body));
        // On failure the response text becomes the assertion message.
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        // Only the first worksheet is read from the returned workbook stream.
        return new XLWorkbook(await response.Content.ReadAsStreamAsync()).Worksheet(1);
    }

    /// <summary>The route called twice at once; both calls must succeed.</summary>
    private async Task<IXLWorksheet[]> Twice(string route, object body = null) => await Task.WhenAll(Sheet(route, body), Sheet(route, body));

    /// <summary>
    /// GetFormattedString returns the cell as displayed, so dates and numbers compare as their
    /// formatted text, such as "05/03/2025" or "20,000".
    /// </summary>
    private static string[] Row(IXLWorksheet sheet, int row, int columns) =>
        Enumerable.Range(1, columns).Select(c => sheet.Cell(row, c).GetFormattedString()).ToArray();

    [Theory]
    [InlineData("stock-import", "phiếu nhập 2|01/04/2025|Kho B|Tặng", "phiếu nhập 1|05/03/2025|Kho A|NXB Giáo dục")]
    [InlineData("stock-export", "phiếu xuất 1|20/03/2025|Kho A|Thư viện huyện")]
    public async Task WarehouseVoucherListHasOneRowPerVoucherOfTheType(string type, params string[] rows)
    {
        var sheet = await Sheet("ExportWarehouseService/GetFileExcel", new { VoucherType = type });

        // Data starts in row 2 below the header; imports come newest first (1 Apr, then 5 Mar).
        Assert.Equal(rows, Enumerable.Range(2, rows.Length).Select(r => string.Join("|", Row(sheet, r, 4))));
        // The row after the last expected one must be empty, so no voucher of the other type or of
        // another application leaks in.
        Assert.True(sheet.Row(rows.Length + 2).IsEmpty());
        // Two calls at once each give the same rows as one call.
        Assert.All(await Twice("ExportWarehouseService/GetFileExcel", new { VoucherType = type }), x => Assert.Equal(rows, Enumerable.Range(2, rows.Length).Select(r => string.Join("|", Row(x, r, 4)))));
        // The date filter reaches past the first 999 vouchers of the type.
        var old = await Sheet("ExportWarehouseService/GetFileExcel", new { VoucherType = type, VoucherDateTo = "2020-12-31T00:00:00" }, ManyVouchers);
        // With an upper bound at the end of 2020, only the voucher added after the thousand 2025
        // ones qualifies.
        Assert.Equal([$"{type} 2020", "15/06/2020"], Row(old, 2, 2));
        Assert.True(old.Row(3).IsEmpty());
    }

    [Fact]
    public async Task StockVoucherListKeepsTheWholeStartDayAndNamesTheDestinationForImports()
    {
        // The start time of 15:00 is later than the 10:00 import on 5 Mar, yet that voucher must
        // still be listed.
        var body = new { VoucherType = "stock-import", VoucherDateFrom = "2025-03-05T15:00:00" };
        // The single call's sheet is put in front of the two concurrent ones so all three are
        // checked the same way.
        foreach (var sheet in (await Twice("ExportStockService/GetFileExcel", body)).Prepend(await Sheet("ExportStockService/GetFileExcel", body)))
        {
            // For imports, column C is headed with the destination location.
            Assert.Equal("Địa điểm đích", sheet.Cell("C1").GetString());
            // This route upper-cases voucher names and shows the state as text: draft for the 1
            // Apr import, approved for the 5 Mar one.
            Assert.Equal(["PHIẾU NHẬP 2", "01/04/2025", "Kho B", "Tặng", "Bản nháp"], Row(sheet, 2, 5));
            Assert.Equal(["PHIẾU NHẬP 1", "05/03/2025", "Kho A", "NXB Giáo dục", "Đã duyệt"], Row(sheet, 3, 5));
        }
        // The date filter reaches past the first 999 vouchers of the type.
        var old = await Sheet("ExportStockService/GetFileExcel", new { VoucherType = "stock-export", VoucherDateTo = "2020-12-31T00:00:00" }, ManyVouchers);
        // The export-type bulk data goes through the same 2020 check, with its name upper-cased.
        Assert.Equal(["STOCK-EXPORT 2020", "15/06/2020"], Row(old, 2, 2));
        Assert.True(old.Row(3).IsEmpty());
    }

    [Fact]
    public async Task StockImportListHasTheImportMovesByDateThenTheSignatures()
    {
        // One call and two calls at once each give the same sheet.
        foreach (var sheet in (await Twice("InventoryExportService/GetFileExcelStockImport", new { })).Prepend(await Sheet("InventoryExportService/GetFileExcelStockImport", new { })))
        {
            // Moves start in row 5. PN001 (5 Mar) comes before PN002 (1 Apr) even though it was
            // added second.
            Assert.Equal(["05/03/2025", "PN001", "Kho A", "TL001", "Toán 6", "10", "cuốn"], Row(sheet, 5, 7));
            Assert.Equal(["01/04/2025", "PN002", "Kho B", "TL002", "Văn 6", "4", "cuốn"], Row(sheet, 6, 7));
            // Row 7 is empty, so the export move PX001 is not listed.
            Assert.True(sheet.Cell("A7").IsEmpty());
            // The signature block follows the data, with its first heading in A10.
            Assert.Equal("NGƯỜI LẬP PHIẾU", sheet.Cell("A10").GetString());
        }
        // An import move past the first 999 moves is listed too.
        var late = await Sheet("InventoryExportService/GetFileExcelStockImport", new { }, ManyVouchers);
        // PN999 is the only import among 1001 moves of ManyVouchers and still shows on the first
        // data row.
        Assert.Equal(["01/06/2025", "PN999"], Row(late, 5, 2));
        Assert.True(late.Cell("A6").IsEmpty());
    }

    [Fact]
    public async Task StockExportDetailHasTheVoucherAndItsLines()
    {
        // The detail route is a GET with the voucher id in the query string.
        var route = $"InventoryExportService/GetFileExcelStockExportDetail?id={ExportVoucherId}";
        foreach (var sheet in (await Twice(route)).Prepend(await Sheet(route)))
        {
            // Column B, rows 3 to 7, hold the voucher's name, accounting object, source store,
            // date and origin.
            Assert.Equal(["phiếu xuất 1", "Thư viện huyện", "Kho A", "20/03/2025", "Điều chuyển"], Enumerable.Range(3, 5).Select(r => sheet.Cell(r, 2).GetString()));
            // The voucher's lines start in row 10, one per line, with quantity as text.
            Assert.Equal(["TL001", "Toán 6", "Hộp", "3", "cuốn"], Row(sheet, 10, 5));
            Assert.Equal(["TL002", "Văn 6", "Gói", "2", "cuốn"], Row(sheet, 11, 5));
        }
    }

    [Fact]
    public async Task BookExportMinutesDetailHasTheNodeAndItsInventoryDetails()
    {
        var route = $"InventoryExportService/GetFileExcelBookExportMinutesDetail?id={MinutesId}";
        foreach (var sheet in (await Twice(route)).Prepend(await Sheet(route)))
        {
            // The minutes' start and end dates are stored as yyyy-MM-dd and shown as dd/MM/yyyy.
            Assert.Equal(["BB001", "Biên bản xuất 1", "Trường A", "02/05/2025", "09/05/2025"], Enumerable.Range(3, 5).Select(r => sheet.Cell(r, 2).GetString()));
            // The single entry parsed from the Inventorydetails JSON fills row 11.
            Assert.Equal(["Toán 6", "Kho A", "Hộp", "7", "cuốn"], Row(sheet, 11, 5));
        }
    }

    [Fact]
    public async Task StockInventoryLinesListHasOneRowPerLine()
    {
        foreach (var sheet in (await Twice("DocumentExportService/GetFileExcel", new { })).Prepend(await Sheet("DocumentExportService/GetFileExcel", new { })))
        {
            // TL001 shows its VoucherDate and the display text of ArchiveTypeId from its metadata;
            // its code fills both columns 2 and 3.
            Assert.Equal(["20/03/2025", "TL001", "TL001", "Toán 6", "Sách", "3"], Row(sheet, 2, 6));
            // TL002 has no metadata, so its date and type cells are empty strings.
            Assert.Equal(["", "TL002", "TL002", "Văn 6", "", "2"], Row(sheet, 3, 6));
        }
    }

    [Theory]
    [InlineData("ExportStockService/GetFileExcel", "TemplateImportExportStock.xlsx", true)]
    [InlineData("ExportWarehouseService/GetFileExcel", "TemplateImportStock.xlsx", true)]
    [InlineData("InventoryExportService/GetFileExcelStockImport", "TemplateStockImport.xlsx", true)]
    [InlineData("DocumentExportService/GetFileExcel", "TemplateDocumentExport.xlsx", true)]
    [InlineData("InventoryExportService/GetFileExcelStockExportDetail?id=00000000-0000-0000-0000-000000000001", "TemplateStockExportDetail.xlsx", false)]
    public async Task WithoutDataTheTemplateComesBack(string route, string template, bool post)
    {
        // A new application id has no data at all. POST routes get a stock-export body; the detail
        // route asks for an id no voucher has.
        var sheet = await Sheet(route, post ? new { VoucherType = "stock-export" } : null, Guid.NewGuid());

        using var expected = new XLWorkbook(Path.Combine(AppContext.BaseDirectory, "ExportFile", template));
        // Every used cell must match the template copied to the ExportFile folder under the test
        // output, in the same order.
        Assert.Equal(expected.Worksheet(1).CellsUsed().Select(x => x.GetString()), sheet.CellsUsed().Select(x => x.GetString()));
    }

    [Theory]
    [InlineData("DocumentExportService/GetFileExcelDeliveredExport", 2, "01/03/2025|2")]
    [InlineData("DocumentExportService/GetFileExcelReaderBorrow", 2, "Toán học|2")]
    [InlineData("DocumentExportService/GetFileExcelReaderTypedocs", 2, "SÁCH|2")]
    [InlineData("DocumentExportService/GetFileExcelReaderWarehouse", 2, "Kho A|2")]
    [InlineData("DocumentExportService/GetFileExcelMostCirculated", 2, "DKCB001|Toán học|Sách|Nguyễn Văn A|1", "DKCB002|Toán học|Sách|Nguyễn Văn A|1")]
    [InlineData("DocumentExportService/GetFileExcelNotCirculated", 2, "BM002|Sách|Lịch sử")]
    [InlineData("DocumentQuantityService/GetFileExcel", 2, "SÁCH|2")]
    [InlineData("MostReadBookByArchiveTypeService/GetFileExcel", 2, "Toán học|Sách|2")]
    [InlineData("ReaderQuantityUserService/GetFileExcel", 2, "2025-02-01|2")]
    [InlineData("ReaderDocumentUsageService/GetFileExcel", 2, "Trần Thị B|Sách|2025-03-01|2")]
    [InlineData("ReaderInformationServedService/GetFileExcel", 2, "Sách|1")]
    [InlineData("ReaderMostBorrowService/GetFileExcel", 2, "Trần Thị B|1")]
    [InlineData("ReaderNotCirculateService/GetFileExcel", 2, "SV002|Lê Văn C")]
    [InlineData("ReaderDepositOrFineService/GetFileExcel", 2, "2025-03-01|Trần Thị B|20,000|5,000")]
    [InlineData("TrackingLogService/GetFileExcelByIndividual", 3, "2025/01/10|DKCB001|Toán học|Nguyễn Văn A|NXB Giáo dục|Hà Nội|2020|50000", "2025/01/11|DKCB002|Toán học|Nguyễn Văn A|NXB Giáo dục|Hà Nội|2020|60000")]
    public async Task StatisticReportHasOneRowPerProcedureRowOrIndexBucket(string route, int firstRow, params string[] rows)
    {
        // The column count comes from the first expected row. For example, "01/03/2025|2" gives 2
        // columns.
        var columns = rows[0].Split('|').Length;
        // One call and two calls at once each give these rows.
        foreach (var sheet in (await Twice(route)).Prepend(await Sheet(route)))
        {
            // Rows start at firstRow: 2 for most reports, 3 for the per-copy tracking log. Two
            // lent copies on 1 Mar give the count 2, and each copy, lent once, gives the
            // most-circulated rows.
            Assert.Equal(rows, Enumerable.Range(firstRow, rows.Length).Select(r => string.Join("|", Row(sheet, r, columns))));
            // Nothing may follow the last expected row.
            Assert.True(sheet.Row(firstRow + rows.Length).IsEmpty());
        }
    }

    [Fact]
    public async Task LoanBookByReaderMergesTheReaderDownItsLoans()
    {
        var sheet = await Sheet("TrackingLogService/GetFileExcelByReaderTypes");

        // Row 2 combines the card, its user's group, the first loan's copy with its record's
        // author, the borrow date from NgayMuon and the due date. The stored gender "0" and the
        // ISO birthday show as displayed here.
        Assert.Equal(["SV001", "Trần Thị B", "Nữ", "06/05/2000", "Học sinh", "DKCB001", "Toán học", "Nguyễn Văn A", "01/03/2025", "15/03/2025"], Row(sheet, 2, 10));
        // The second loan only fills the loan columns of row 3.
        Assert.Equal("DKCB002", sheet.Cell("F3").GetString());
        // The reader's cell in column A is merged down over both loan rows.
        Assert.Equal("A2:A3", sheet.Cell("A3").MergedRange()?.RangeAddress.ToString());
    }

    [Fact]
    public async Task MagazineRegisterListsTheRecordsOfTheArchiveTypeCodes()
    {
        var sheet = await Sheet("TrackingLogService/GetFileExcelByMagazine", new { ArchiveTypeCodes = new[] { "SACH" } });

        // Code SACH matches both records. BM002 has no author, so that cell is empty. The rows are
        // sorted before comparing, so their order in the sheet does not matter.
        Assert.Equal(["BM001|Toán học|Nguyễn Văn A|Sách", "BM002|Lịch sử||Sách"], new[] { 2, 3 }.Select(r => string.Join("|", Row(sheet, r, 4))).Order());
        // Only two records exist, so row 4 is empty.
        Assert.True(sheet.Row(4).IsEmpty());
    }
}
