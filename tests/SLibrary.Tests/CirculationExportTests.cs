/*
 * Posts the library's circulation export routes to the test server and opens each answer as a
 * workbook or Word document to compare cell text against seeded data. The constructor seeds one
 * application with two borrow orders, a supplier order, catalogue records with copies, payments,
 * users and borrow-vote settings, but only when that application has no order group yet. Many
 * routes go through PostTwice, which sends two overlapping requests and checks that both answers
 * carry the same sheet or document XML. Rows and WordRows flatten the results into pipe-joined
 * lines for comparison. Some tests seed a fresh application id so their extra rows stay out of the
 * shared exports.
 */
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Xml.Linq;
using ClosedXML.Excel;
using GALREVAN.Dictionary.Entities;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Identity.DB.Entities;
using GALREVAN.OrderService.Entities;
using GALREVAN.OrderService.Business;
using GALREVAN.OrderService.Entities.Enums;
using GALREVAN.SLibrary.DB;
using GALREVAN.SLibrary.ExcelFlow.Business.Circulate;
using Microsoft.Extensions.DependencyInjection;

namespace SLibrary.Tests;

/// <summary>
/// The circulation exports through their routes, on two readers: An with an overdue loan of two
/// copies and a deposit, Bình with a returned loan and a paid fine; plus one supplier order.
/// </summary>
public class CirculationExportTests : IClassFixture<SLibraryFactory>
{
    /// <summary>
    /// Filter body that selects line items whose Type metadata equals borrow. Tests add properties
    /// such as ListItemId by replacing the text in front of MetaDataQueries.
    /// </summary>
    private const string Loans = "{\"MetaDataQueries\":[{\"Filters\":[{\"FieldName\":\"Type\",\"Compare\":[{\"FieldValues\":\"borrow\",\"FieldOperator\":\"EQ\"}]}]}]}";
    /// <summary>
    /// The same filter with only the value swapped, so it selects the line items tagged
    /// Type=supplier.
    /// </summary>
    private static readonly string Supplies = Loans.Replace("borrow", "supplier");
    /// <summary>
    /// Static so that Seed, which runs once, and every later test instance agree on the id of the
    /// overdue order. The borrow-vote test asks for that order by this id.
    /// </summary>
    private static readonly Guid AnOrderId = Guid.NewGuid();

    private readonly SLibraryFactory _factory;
    private readonly HttpClient _client;

    public CirculationExportTests(SLibraryFactory factory)
    {
        _factory = factory;
        // Every request in the class goes through this client to the fixture's in-process server.
        _client = factory.CreateClient();
        // The database context is resolved from its own scope, which is disposed at the end of the
        // constructor.
        using var scope = factory.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<SLibraryDbContext>();
        // xUnit builds a new instance for each test while the fixture and its database are shared.
        // Without this check, each test would add the seed again and every export would show
        // duplicate rows.
        if (!db.OrderGroups.Any(x => x.ApplicationId == factory.ApplicationId))
        {
            Seed(db, factory.ApplicationId);
        }
    }

    [Fact]
    public async Task BorrowListExcelWordAndStatistic()
    {
        // Rows 6 to 8 list one borrow copy each, and row 9 holds the total: 85,000 + 120,000 +
        // 50,000 = 255,000. The third price is stored as "50.000 VND" and still counts as 50,000.
        // The sixth column shows the first three characters of each classification, so 895.92
        // shows as 895.
        var sheet = Sheet(await PostTwice("BorrowExcelService/GetFileExcel", Loans));
        Assert.Equal(new[]
        {
            "1|DKCB0001|01/01/2025|15/01/2025|Lập trình C#|005|85,000đ|Quá hạn",
            "2|DKCB0002|01/01/2025|15/01/2025|Cơ sở dữ liệu|005|120,000đ|Quá hạn",
            "3|DKCB0003|05/02/2025|20/02/2025|Văn học Việt Nam|895|50,000đ|",
            "Cộng:||||||255,000đ|",
        }, Rows(sheet, 6, 9, 8));
        // The total spelled out in words sits in A13, four rows below the total row.
        Assert.Equal("(Trị giá: hai trăm năm mươi lăm nghìn đồng)", sheet.Cell("A13").GetString());
        // Limiting ListItemId to the two overdue copies gives 85,000 + 120,000 = 205,000. With one
        // data row fewer, the words line moves up to A12.
        Assert.Equal("(Trị giá: hai trăm linh năm nghìn đồng)",
            Sheet(await Post("BorrowExcelService/GetFileExcel", Loans.Replace("{\"Meta", "{\"ListItemId\":[\"DKCB0001\",\"DKCB0002\"],\"Meta"))).Cell("A12").GetString());
        // A server culture that groups thousands with "." spells the same total.
        var culture = CultureInfo.CurrentCulture;
        // vi-VN groups thousands with a dot, so this run shows that the spelled total does not
        // depend on how the number is formatted.
        CultureInfo.CurrentCulture = new CultureInfo("vi-VN");
        try
        {
            using var scope = _factory.Services.CreateScope();
            // The service is called in-process with the same filter deserialized into its query
            // model, so the export runs under the culture just set.
            var vietnamese = await scope.ServiceProvider.GetRequiredService<IBorrowExcelService>().GetFileExcel(_factory.ApplicationId, null, null, Newtonsoft.Json.JsonConvert.DeserializeObject<OrderLineItemQueryModel>(Loans));
            Assert.Equal("(Trị giá: hai trăm năm mươi lăm nghìn đồng)", Sheet(vietnamese.ToArray()).Cell("A13").GetString());
        }
        finally
        {
            // Restored in finally so that a failing assertion does not leave vi-VN set for later
            // code on this thread.
            CultureInfo.CurrentCulture = culture;
        }

        // Table row 1 carries the column headings, and each copy has a row from index 2 on.
        var word = WordRows(await PostTwice("BorrowExcelService/GetFileWord", Loans));
        Assert.Equal("Số ĐKCB|Nhan đề|Năm xuất bản|Nhà xuát bản|KH phân loại|Kiểu tài liệu|Trạng thái", word[1]);
        // The fifth column joins the 082a and 082b values with "/", so a copy missing both shows
        // only the slash. DKCB0003 has no 260c or 260b fields, so its year and publisher cells are
        // empty.
        Assert.Equal(new[]
        {
            "DKCB0001|Lập trình C#|2020|NXB Trẻ|005.133/PH-L|Sách|Tài liệu không sẵn sàng cho mượn",
            "DKCB0002|Cơ sở dữ liệu|2019|NXB Giáo dục|005.74/|Sách|Tài liệu không sẵn sàng cho mượn",
            "DKCB0003|Văn học Việt Nam|||/|Tạp chí|Tài liệu sẵn sàng cho mượn",
        }, word.Skip(2));

        // The statistic has one row per store. The last two columns are 1 and 2 for the store
        // holding both copies of PM001. After a blank row, the total row sums the stores to 2 and
        // 3.
        Assert.Equal(new[] { "1|Kho B|05/02/2025|1|1", "2|Kho A|01/01/2025|1|2", "", "||Tổng: |2|3" },
            Rows(Sheet(await PostTwice("BorrowExcelService/GetFileExcelStatistic", Loans)), 2, 5, 5));
        // Filtering to DKCB0003 leaves only its store, so the blank row and the total row move up
        // by one.
        Assert.Equal(new[] { "1|Kho B|05/02/2025|1|1", "", "||Tổng: |1|1" },
            Rows(Sheet(await Post("BorrowExcelService/GetFileExcelStatistic", "{\"ListItemId\":[\"DKCB0003\"]}")), 2, 4, 5));
    }

    [Fact]
    public async Task BorrowTicketsAndHistory()
    {
        // The list has one row per borrow order, and the later-created PM002 comes first.
        Assert.Equal(new[]
        {
            "PM002|DG002|Trần Thị Bình|5 Trần Phú|05/02/2025|20/02/2025|Hoàn thành",
            "PM001|DG001|Nguyễn Văn An|12 Lê Lợi|01/01/2025|15/01/2025|Quá hạn",
        }, Rows(Sheet(await PostTwice("BorrowTicketService/GetFileExcelBorrowTicket", "{}")), 2, 3, 7));
        // The history type shows the creator's and the last modifier's names from the seeded
        // users, followed by the created and modified dates. The two orders swap their creator and
        // modifier.
        Assert.Equal(new[]
        {
            "PM002|Quản trị Minh|Thủ thư Lan|05/02/2025|19/02/2025",
            "PM001|Thủ thư Lan|Quản trị Minh|01/01/2025|20/01/2025",
        }, Rows(Sheet(await PostTwice("BorrowTicketService/GetFileExcel?type=history-borrow", "{}")), 2, 3, 5));
        // A user no longer in the user list leaves the name empty.
        var app = Guid.NewGuid();
        // A fresh application id keeps this extra order out of the shared seed's exports.
        using (var scope = _factory.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<SLibraryDbContext>();
            // Both user ids are new Guids that match no seeded user.
            db.OrderGroups.Add(Order(app, Guid.NewGuid(), "PM009", "Lê Thị Hoa", "DG009", "1 Hùng Vương", "2025-03-15", OrderStatusEnum.Completed, "2025-03-01", "2025-03-02", Guid.NewGuid(), Guid.NewGuid()));
            db.SaveChanges();
        }
        // The dedicated history route uses the same layout, and the unknown user ids leave columns
        // 2 and 3 empty.
        Assert.Equal("PM009|||01/03/2025|02/03/2025", Rows(Sheet(await Post("BorrowTicketService/GetFileExcelHistoryBorrow", "{}", app)), 2, 2, 5)[0]);
        // A type value other than history-borrow is answered with 400 instead of a file.
        var other = await _client.PostAsync($"/api/{_factory.ApplicationId}/BorrowTicketService/GetFileExcel?type=other", Json("{}"));
        Assert.Equal(HttpStatusCode.BadRequest, other.StatusCode);
    }

    [Fact]
    public async Task BooksToBringAndOverdueBooks()
    {
        // Both lists share one template; asked for at once, each gets its own rows.
        var both = await Task.WhenAll(Post("BringExpiredBookService/GetFileExcelBringBook", "{}"), Post("BringExpiredBookService/GetFileExcelExpiredBook", "{\"OrderStatusObj\":\"OverdueTime\"}"));
        // Rows follow line-item creation time, newest first. DKCB0002 was created one minute after
        // DKCB0001, so it comes before it.
        Assert.Equal(new[]
        {
            "DKCB0003|Văn học Việt Nam|Hoài Thanh|Tạp chí|Trần Thị Bình|PM002",
            "DKCB0002|Cơ sở dữ liệu|Lê Minh|Sách|Nguyễn Văn An|PM001",
            "DKCB0001|Lập trình C#|Phạm Hùng|Sách|Nguyễn Văn An|PM001",
        }, Rows(Sheet(both[0]), 2, 4, 6));
        // Row 4 must read empty, which shows that no row from the concurrent bring-list export
        // ended up in this sheet.
        Assert.Equal(new[]
        {
            "DKCB0002|Cơ sở dữ liệu|Lê Minh|Sách|Nguyễn Văn An|PM001",
            "DKCB0001|Lập trình C#|Phạm Hùng|Sách|Nguyễn Văn An|PM001",
            "",
        }, Rows(Sheet(both[1]), 2, 4, 6));
    }

    [Fact]
    public async Task BorrowStatusAndMostBorrowed()
    {
        // There is one row per copy, so PM001 appears twice. Its overdue copies leave column 5
        // empty, while the completed loan shows its term end.
        Assert.Equal(new[]
        {
            "PM002|1|Trần Thị Bình|05/02/2025|20/02/2025|Hoàn thành",
            "PM001|1|Nguyễn Văn An|01/01/2025||Quá hạn",
            "PM001|1|Nguyễn Văn An|01/01/2025||Quá hạn",
        }, Rows(Sheet(await PostTwice("BorrowStatusService/GetFileExcel", Loans)), 2, 4, 6));
        // Titles appear with their loan dates, newest line item first.
        Assert.Equal(new[] { "Văn học Việt Nam|05/02/2025", "Cơ sở dữ liệu|01/01/2025", "Lập trình C#|01/01/2025" },
            Rows(Sheet(await PostTwice("MostBorrowedService/GetFileExcel", Loans)), 2, 4, 2));
    }

    [Fact]
    public async Task ReadersLoansAndPayments()
    {
        // The completed loan gets a returned label and the overdue loan a late-return label, each
        // next to the order's term end.
        Assert.Equal(new[] { "PM002|DG002|Trần Thị Bình|20/02/2025|Đã trả", "PM001|DG001|Nguyễn Văn An|15/01/2025|Trả quá hạn" },
            Rows(Sheet(await Post("ReaderBorrowDocumentService/GetFileExcel", "{\"Type\":\"borrow\"}")), 2, 3, 5));
        // Payments are listed newest first. The first column is the NgayMuon text exactly as
        // stored, and amounts use comma grouping, so 1250000 shows as 1,250,000.
        Assert.Equal(new[]
        {
            "2025-02-05T09:30:00.000Z|HD001|DG002|Trần Thị Bình|15,000",
            "2025-01-01T08:00:00.000Z|HD002|DG001|Nguyễn Văn An|1,250,000",
        }, Rows(Sheet(await Post("ReaderViolationService/GetFileExcel", "{}")), 2, 3, 5));
    }

    [Fact]
    public async Task SupplierStatisticsAndShoppingPlan()
    {
        // These are the supplier order's line items, newest first, with dates from NgayDatHang and
        // NgayNhanHang. A missing receive date leaves its cell empty.
        Assert.Equal(new[]
        {
            "Giáo trình Lý|Công ty Sách ABC|02/03/2025||3|Đã hoàn thành",
            "Giáo trình Toán|Công ty Sách ABC|01/03/2025|10/03/2025|5|Chờ thanh toán",
        }, Rows(Sheet(await PostTwice("OrderSupplierService/GetFileExcelAdditionalStatistics", Supplies)), 2, 3, 6));
        // The plan writes its dates with dashes and shows the item code and a status word in place
        // of quantity and label.
        var plan = new[]
        {
            "Giáo trình Lý|Công ty Sách ABC|02-03-2025||DKCB0101|Returned",
            "Giáo trình Toán|Công ty Sách ABC|01-03-2025|10-03-2025|DKCB0100|New",
        };
        // Plan data starts at row 3, one row lower than the statistics sheet.
        Assert.Equal(plan, Rows(Sheet(await PostTwice("OrderSupplierService/GetFileExcelShoppingPlan", Supplies)), 3, 4, 6));
        // The Word plan must match the sheet line for line once its two heading rows are skipped.
        Assert.Equal(plan, WordRows(await PostTwice("OrderSupplierService/GetFileWordShoppingPlan", Supplies)).Skip(2));
    }

    /// <summary>
    /// The rate is lent copies over all copies of a record: 1 of 2 gives 50.00% and 1 of 1 gives
    /// 100.00%. The higher rate comes first, and row 4 is empty.
    /// </summary>
    [Fact]
    public async Task BorrowingRateOfEachRecord()
    {
        // BM001 has copies DKCB0001 (lent) and DKCB0009, BM002 only DKCB0003 (lent).
        Assert.Equal(new[] { "BM002|Văn học Việt Nam|Hoài Thanh|Tạp chí|100.00%", "BM001|Lập trình C#|Phạm Hùng|Sách|50.00%", "" },
            Rows(Sheet(await PostTwice("OrderSupplierService/GetFileExcelBorrowingRate", "{}")), 2, 4, 5));
    }

    [Fact]
    public async Task BorrowVoteOfOneOrder()
    {
        // The template is filled for the seeded overdue order, and A1 takes the TitleName system
        // parameter.
        var sheet = Sheet(await PostTwice($"OrderSupplierService/GetFileExcelBorrowVote?orderId={AnOrderId}", "{}"));
        Assert.Equal("PHIẾU MƯỢN TÀI LIỆU - THƯ VIỆN", sheet.Cell("A1").GetString());
        // The reader's name and address sit in column B, and the card number sits in D6.
        Assert.Equal(new[] { "Nguyễn Văn An", "12 Lê Lợi", "Số thẻ: DG001" }, new[] { "B6", "B7", "D6" }.Select(x => sheet.Cell(x).GetString()));
        // Rows 10 and 11 are compared without their first column and then sorted, because the two
        // lines may come in either order. The numbering in A10 and A11 is checked separately.
        Assert.Equal(new[] { "Cơ sở dữ liệu|DKCB0002|01/01/2025|15/01/2025", "Lập trình C#|DKCB0001|01/01/2025|15/01/2025" },
            Rows(sheet, 10, 11, 5).Select(x => x[(x.IndexOf('|') + 1)..]).Order());
        Assert.Equal("1|2", sheet.Cell("A10").GetString() + "|" + sheet.Cell("A11").GetString());
        // The place comes from the ProvinceName parameter. Only this prefix is checked because the
        // rest holds the current date.
        Assert.StartsWith("Lạng Sơn, ngày ", sheet.Cell("C13").GetString());
        // The signature labels sit in row 14, and the reader's name is repeated in B18.
        Assert.Equal("Bạn đọc|Thủ thư|Nguyễn Văn An", $"{sheet.Cell("B14").GetString()}|{sheet.Cell("C14").GetString()}|{sheet.Cell("B18").GetString()}");

        // A line without a loan date leaves its date cell empty.
        var app = Guid.NewGuid();
        // This order's only item carries no NgayMuon field.
        var order = Order(app, Guid.NewGuid(), "PM010", "Lê Thị Hoa", "DG010", "1 Hùng Vương", "2025-03-15", OrderStatusEnum.NotReturned, "2025-03-01", "2025-03-01", Guid.NewGuid(), Guid.NewGuid(),
            Item(app, "DKCB0200", "Địa lý", "Lê Thị Hoa", OrderStatusEnum.NotReturned, 1, 1, "2025-03-01", "Type=borrow"));
        using (var scope = _factory.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<SLibraryDbContext>();
            // Settings are stored per application, so the new application needs its own title and
            // province.
            db.SysParams.AddRange(new SysParam { Id = Guid.NewGuid(), ApplicationId = app, Key = "galrevan-BorrowVoteSetting-TitleName", Value = "PHIẾU MƯỢN" },
                new SysParam { Id = Guid.NewGuid(), ApplicationId = app, Key = "galrevan-BorrowVoteSetting-ProvinceName", Value = "Huế" });
            db.OrderGroups.Add(order);
            db.SaveChanges();
        }
        // Slicing with [2..] drops the row number and its pipe. The empty third part is the
        // missing loan date, and the last part is the order's term end.
        Assert.Equal("Địa lý|DKCB0200||15/03/2025", Rows(Sheet(await Post($"OrderSupplierService/GetFileExcelBorrowVote?orderId={order.Id}", "{}", app)), 10, 10, 5)[0][2..]);
    }

    [Fact]
    public async Task NoDataGivesTheTemplates()
    {
        // This application id has no data of any kind.
        var none = Guid.NewGuid();
        var exportFile = Path.Combine(AppContext.BaseDirectory, "ExportFile");
        // Each list answers with its own template unchanged.
        Assert.Equal(File.ReadAllBytes(Path.Combine(exportFile, "TemplateBorrowExcel.xlsx")), await Post("BorrowExcelService/GetFileExcel", Loans, none));
        Assert.Equal(File.ReadAllBytes(Path.Combine(exportFile, "TemplateBorrowExcel2.xlsx")), await Post("BorrowExcelService/GetFileExcelStatistic", Loans, none));
        // An order id that matches nothing also returns the borrow-vote template unchanged.
        Assert.Equal(File.ReadAllBytes(Path.Combine(exportFile, "TemplateBorrowVote.xlsx")),
            await Post($"OrderSupplierService/GetFileExcelBorrowVote?orderId={Guid.NewGuid()}", "{}", none));
        // With no data, each of these routes returns a sheet whose last used row is the header
        // row.
        foreach (var route in new[] { "BorrowTicketService/GetFileExcelBorrowTicket", "BringExpiredBookService/GetFileExcelExpiredBook", "BorrowStatusService/GetFileExcel", "OrderSupplierService/GetFileExcelAdditionalStatistics", "OrderSupplierService/GetFileExcelBorrowingRate" })
        {
            Assert.Equal(1, Sheet(await Post(route, "{}", none)).LastRowUsed().RowNumber());
        }
        // The shopping plan's header spans two rows, so its last used row is 2.
        Assert.Equal(2, Sheet(await Post("OrderSupplierService/GetFileExcelShoppingPlan", "{}", none)).LastRowUsed().RowNumber());
    }

    [Fact]
    public async Task LoanDateNotInTheExactPatternStopsTheLoanListOnly()
    {
        var app = Guid.NewGuid();
        using (var scope = _factory.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<SLibraryDbContext>();
            // BAD1 stores NgayMuon as day/month/year, while OK1 uses the ISO form with
            // milliseconds and Z, like the main seed.
            db.OrderLineItems.AddRange(
                Item(app, "BAD1", "Sai ngày", "Nguyễn Văn An", OrderStatusEnum.OverdueTime, 0, 1, "2025-01-01", "NgayMuon=01/01/2025"),
                Item(app, "OK1", "Đúng ngày", "Nguyễn Văn An", OrderStatusEnum.OverdueTime, 0, 1, "2025-01-02", "NgayMuon=2025-01-02T08:00:00.000Z"));
            db.SaveChanges();
        }
        // The unfiltered list includes BAD1, and the whole export answers 400.
        var bad = await _client.PostAsync($"/api/{app}/BorrowExcelService/GetFileExcel", Json("{}"));
        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
        // The failed run removed its working copy, so the next one can make it again.
        Assert.Equal("1|OK1|02/01/2025", Rows(Sheet(await Post("BorrowExcelService/GetFileExcel", "{\"ListItemId\":[\"OK1\"]}", app)), 6, 6, 3)[0]);
        // The status export still lists BAD1. Because the item belongs to no order, the order
        // number column is empty, and both date columns are empty too.
        Assert.Equal("|1|Nguyễn Văn An||", Rows(Sheet(await Post("BorrowStatusService/GetFileExcel", "{\"ListItemId\":[\"BAD1\"]}", app)), 2, 2, 5)[0]);
    }

    private async Task<byte[]> Post(string route, string json, Guid? applicationId = null)
    {
        // The shared application is used unless an id is given.
        var response = await _client.PostAsync($"/api/{applicationId ?? _factory.ApplicationId}/{route}", Json(json));
        // Every route posted this way must answer 200 before its body is read as file bytes.
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadAsByteArrayAsync();
    }

    /// <summary>Posts the route twice at once; both answers succeed and read alike.</summary>
    private async Task<byte[]> PostTwice(string route, string json)
    {
        // Both requests run at the same time, so any shared template copy or other state between
        // exports is exercised under overlap.
        var both = await Task.WhenAll(Post(route, json), Post(route, json));
        // Only the XML parts picked by Content are compared, so differences elsewhere in the zip
        // package do not fail the test.
        Assert.Equal(Content(both[0]), Content(both[1]));
        return both[0];
    }

    /// <summary>The sheets, shared strings or document body of a workbook or Word file.</summary>
    private static string Content(byte[] bytes) => string.Concat(new ZipArchive(new MemoryStream(bytes)).Entries
        .Where(x => x.FullName.StartsWith("xl/worksheets/") || x.FullName is "xl/sharedStrings.xml" or "word/document.xml")
        .Select(x => new StreamReader(x.Open()).ReadToEnd()));

    private static StringContent Json(string json) => new(json, Encoding.UTF8, "application/json");

    /// <summary>
    /// Tests read only the first worksheet of each workbook.
    /// </summary>
    private static IXLWorksheet Sheet(byte[] bytes) => new XLWorkbook(new MemoryStream(bytes)).Worksheet(1);

    /// <summary>Rows first..last, columns A..columns, each as its cells' text joined by "|".</summary>
    private static string[] Rows(IXLWorksheet sheet, int first, int last, int columns) =>
        Enumerable.Range(first, last - first + 1)
            .Select(r => Enumerable.Range(1, columns).Select(c => sheet.Cell(r, c).GetString()).ToList())
            .Select(cells => cells.All(x => x == "") ? "" : string.Join("|", cells))
            .ToArray();

    /// <summary>Each table row of the document, its cells' text joined by "|".</summary>
    private static List<string> WordRows(byte[] bytes)
    {
        // The package is opened straight from the bytes, and only word/document.xml is read.
        using var zip = new System.IO.Compression.ZipArchive(new MemoryStream(bytes));
        // All table, row, cell and text elements live in the WordprocessingML main namespace.
        XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        // A cell's text is the concatenation of all its w:t runs, so formatting splits inside a
        // cell do not show in the result.
        var document = XDocument.Load(zip.GetEntry("word/document.xml").Open());
        return document.Descendants(w + "tr")
            .Select(tr => string.Join("|", tr.Elements(w + "tc").Select(tc => string.Concat(tc.Descendants(w + "t").Select(t => t.Value)))))
            .ToList();
    }

    private static void Seed(SLibraryDbContext db, Guid app)
    {
        // The two users create and modify the borrow orders, and the history export prints their
        // names.
        var lan = new IdmUser { Id = Guid.NewGuid(), ApplicationId = app, UserName = "lan", Name = "Thủ thư Lan" };
        var minh = new IdmUser { Id = Guid.NewGuid(), ApplicationId = app, UserName = "minh", Name = "Quản trị Minh" };
        db.IdmUsers.AddRange(lan, minh);
        // The borrow-vote export reads these two keys for its title and its place line.
        db.SysParams.AddRange(
            new SysParam { Id = Guid.NewGuid(), ApplicationId = app, Key = "galrevan-BorrowVoteSetting-TitleName", Value = "PHIẾU MƯỢN TÀI LIỆU - THƯ VIỆN" },
            new SysParam { Id = Guid.NewGuid(), ApplicationId = app, Key = "galrevan-BorrowVoteSetting-ProvinceName", Value = "Lạng Sơn" });
        const string an = "Nguyễn Văn An", binh = "Trần Thị Bình", abc = "Công ty Sách ABC";
        var overdue = OrderStatusEnum.OverdueTime;
        // Item arguments are item id, title, customer, order status, numeric status, quantity,
        // creation time, and then metadata as name=value or name=value|text. Creation times differ
        // so that the newest-first orderings are fixed.
        db.OrderGroups.AddRange(
            Order(app, AnOrderId, "PM001", an, "DG001", "12 Lê Lợi", "2025-01-15", overdue, "2025-01-01", "2025-01-20", lan.Id, minh.Id,
                Item(app, "DKCB0001", "Lập trình C#", an, overdue, 3, 1, "2025-01-01 08:00", "Type=borrow", "MaPhieu=PM001", "NgayMuon=2025-01-01T08:00:00.000Z",
                    "customTermEndDate=2025-01-15", "tentacgia=Phạm Hùng", "ArchiveTypeId=a1|Sách", "082a=005.133", "082b=PH-L", "020c=85000", "952z=Quá hạn",
                    "952b=k1|Kho A", "260c=2020", "260b=NXB Trẻ", "952y=s|Sách", "9520=false"),
                Item(app, "DKCB0002", "Cơ sở dữ liệu", an, overdue, 3, 1, "2025-01-01 08:01", "Type=borrow", "MaPhieu=PM001", "NgayMuon=2025-01-01T08:00:00.000Z",
                    "customTermEndDate=2025-01-15", "tentacgia=Lê Minh", "ArchiveTypeId=a1|Sách", "082a=005.74", "020c=120000", "952z=Quá hạn",
                    "952b=k1|Kho A", "260c=2019", "260b=NXB Giáo dục", "952y=s|Sách")),
            Order(app, Guid.NewGuid(), "PM002", binh, "DG002", "5 Trần Phú", "2025-02-20", OrderStatusEnum.Completed, "2025-02-05", "2025-02-19", minh.Id, lan.Id,
                Item(app, "DKCB0003", "Văn học Việt Nam", binh, OrderStatusEnum.Completed, 2, 1, "2025-02-05 09:30", "Type=borrow", "MaPhieu=PM002",
                    "NgayMuon=2025-02-05T09:30:00.000Z", "customTermEndDate=02/20/2025 17:00:00", "tentacgia=Hoài Thanh", "ArchiveTypeId=a2|Tạp chí",
                    "KHPhanLoai=895.92", "020c=50.000 VND", "KhoTaiLieu=Kho B", "952y=t|Tạp chí", "9520=true")),
            new OrderGroupEntity
            {
                Id = Guid.NewGuid(), ApplicationId = app, Type = "supplier", OrderNumber = "DH001", CustomerName = abc, CreatedOnDate = new DateTime(2025, 3, 1),
                OrderForms = { new OrderFormEntity { Id = Guid.NewGuid(), Name = "supplier", LineItems =
                {
                    Item(app, "DKCB0100", "Giáo trình Toán", abc, OrderStatusEnum.Undefined, 0, 5, "2025-03-01", "Type=supplier", "NgayDatHang=2025-03-01", "NgayNhanHang=2025-03-10"),
                    Item(app, "DKCB0101", "Giáo trình Lý", abc, OrderStatusEnum.Completed, 2, 3, "2025-03-02", "Type=supplier", "NgayDatHang=2025-03-02"),
                } } },
            });
        // Records carry the archive type. Copies point to their record through ParentId, so BM001
        // has two copies and BM002 has one.
        var bm001 = Record(app, "BM001", "Lập trình C#", "Phạm Hùng", "a1|Sách");
        var bm002 = Record(app, "BM002", "Văn học Việt Nam", "Hoài Thanh", "a2|Tạp chí");
        // DKCB0009 is never lent, which keeps BM001's borrowing rate at half.
        db.Nodes.AddRange(bm001, bm002, Copy(bm001, "DKCB0001"), Copy(bm001, "DKCB0009"), Copy(bm002, "DKCB0003"));
        // Payments carry a loan time and a card number in metadata. They are created in the
        // reverse order of their invoice numbers.
        db.OrderPayments.AddRange(
            new BaseOrderFormPaymentEntity { Id = Guid.NewGuid(), ApplicationId = app, InvoiceNumber = "HD001", CustomerName = binh, Amount = 15000,
                CreatedOnDate = new DateTime(2025, 2, 21), MetadataContentObjs = Meta("NgayMuon=2025-02-05T09:30:00.000Z", "SoThe=DG002") },
            new BaseOrderFormPaymentEntity { Id = Guid.NewGuid(), ApplicationId = app, InvoiceNumber = "HD002", CustomerName = an, Amount = 1250000,
                CreatedOnDate = new DateTime(2025, 1, 1), MetadataContentObjs = Meta("NgayMuon=2025-01-01T08:00:00.000Z", "SoThe=DG001") });
        db.SaveChanges();
    }

    /// <summary>
    /// Builds a borrow order with one address and one form holding the given items. NgayMuon is the
    /// created text plus T08:00:00.000Z, so a date-only argument is needed. SoThe pairs a value
    /// prefixed c- with the card as its text.
    /// </summary>
    private static OrderGroupEntity Order(Guid app, Guid id, string number, string customer, string card, string address, string termEnd, OrderStatusEnum status,
        string created, string modified, Guid createdBy, Guid modifiedBy, params BaseOrderLineItemEntity[] items) => new()
    {
        Id = id, ApplicationId = app, Type = "borrow", OrderNumber = number, CustomerId = card, CustomerName = customer, CustomTermEndDate = DateTime.Parse(termEnd),
        StatusEnumObj = status, CreatedByUserId = createdBy, LastModifiedByUserId = modifiedBy, CreatedOnDate = DateTime.Parse(created), LastModifiedOnDate = DateTime.Parse(modified),
        MetadataContentObjs = Meta($"NgayMuon={created}T08:00:00.000Z", $"SoThe=c-{card}|{card}"),
        Addresses = { new OrderAddressEntity { Id = Guid.NewGuid(), Line1 = address, MetadataContentObjs = Meta($"SoThe=c-{card}|{card}") } },
        OrderForms = { new OrderFormEntity { Id = Guid.NewGuid(), Name = "borrow", LineItems = items.ToList() } },
    };

    /// <summary>
    /// DateTime.Parse reads the creation text under the current culture, and the seed passes it in
    /// year-month-day order.
    /// </summary>
    private static BaseOrderLineItemEntity Item(Guid app, string itemId, string name, string customer, OrderStatusEnum orderStatus, int status, int quantity, string created, params string[] meta) => new()
    {
        Id = Guid.NewGuid(), ApplicationId = app, ItemId = itemId, ItemName = name, CustomerName = customer, Quantity = quantity,
        OrderStatusObj = orderStatus, Status = status, CreatedOnDate = DateTime.Parse(created), MetadataContentObjs = Meta(meta),
    };

    /// <summary>
    /// A record is a filenet-record node. Its archive type is in MetadataObj, and the author is
    /// under 100a in MetadataContentObj.
    /// </summary>
    private static NodeEntity Record(Guid app, string code, string name, string author, string archiveType) => new()
    {
        Id = Guid.NewGuid(), ApplicationId = app, Code = code, Name = name, Type = "filenet-record",
        MetadataObj = Meta($"ArchiveTypeId={archiveType}"), MetadataContentObj = Meta($"100a={author}"),
    };

    /// <summary>
    /// A copy is a variant node with its record's name, linked to the record through ParentId.
    /// </summary>
    private static NodeEntity Copy(NodeEntity record, string code) => new()
    {
        Id = Guid.NewGuid(), ApplicationId = record.ApplicationId, ParentId = record.Id, Code = code, Name = record.Name, Type = "variant",
    };

    /// <summary>Fields "name=value" or "name=value|text".</summary>
    private static List<MetaField> Meta(params string[] fields) => fields.Select(x => x.Split('=', 2)).Select(x => new MetaField
    {
        FieldName = x[0], FieldValues = x[1].Split('|')[0], FieldValueTexts = x[1].Contains('|') ? x[1].Split('|')[1] : null,
    }).ToList();
}
