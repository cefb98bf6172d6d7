/*
 * Tests the export endpoints end to end through the test host. The first instance seeds the shared
 * fixture database with two archive types, a collection holding two records, three copies and a
 * contract, and later instances find that data and skip seeding. Each test downloads a file over
 * HTTP and reads it back: ClosedXML opens the spreadsheets, and WordText turns the document's XML
 * into plain lines. Cells or lines are then checked against expected values. Most tests also send
 * the same request twice at once through Twice and require both results to match the first
 * download, and two tests require failure when the search URL is changed.
 */
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using GALREVAN.BaseService.Entities;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Entities.Enums;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Entities.Enums;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.OrderService.Entities;
using GALREVAN.SLibrary.DB;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace SLibrary.Tests;

/// <summary>
/// Catalogue and document exports: two records of two archive types in one collection, with copies,
/// contracts, loans and a folder of two files.
/// </summary>
public class CatalogueExportTests : IClassFixture<SLibraryFactory>
{
    /// <summary>
    /// These ids are static because only the first test instance seeds the database. Later
    /// instances must use the same ids to find those rows; instance fields would give every test
    /// new Guids that match nothing.
    /// </summary>
    private static readonly Guid Book = Guid.NewGuid(), Thesis = Guid.NewGuid(), Collection = Guid.NewGuid(), Record1 = Guid.NewGuid(), Record2 = Guid.NewGuid();
    private readonly SLibraryFactory _factory;
    private readonly HttpClient _client;

    public CatalogueExportTests(SLibraryFactory factory)
    {
        _factory = factory;
        _client = factory.CreateClient();
        using var scope = factory.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<SLibraryDbContext>();
        // xUnit builds a new instance for each test, but the database belongs to the shared
        // fixture. Any row in BaseCategories means an earlier instance already seeded it, and
        // seeding again would add duplicates.
        if (db.BaseCategories.Any())
        {
            return;
        }
        db.BaseCategories.AddRange(
            new BaseCategoryEntity { Id = Book, ApplicationId = factory.ApplicationId, Type = "filenet-archive-type", Name = "Sách", Order = 1 },
            new BaseCategoryEntity { Id = Thesis, ApplicationId = factory.ApplicationId, Type = "filenet-archive-type", Name = "Luận văn", Order = 2 });
        db.SaveChanges();
        // Record1 has two copies and Record2 has one, which gives the counts asserted later ("Có 2
        // tài liệu", "Tổng số tài liệu: 2" and ": 1"). Record2 has no 260a, 245b, 245n or 082a,
        // which the expected values show as blanks. The copies and the contract hang off the same
        // application but are not records.
        SaveNodes(factory,
            new NodeEntity { Id = Collection, Code = "kho01", Name = "Kho sách chung", Type = "filenet-record-collection", StatusObj = StatusEnum.Reviewed, CreatedOnDate = new DateTime(2024, 3, 5),
                MetadataObj = [Meta("ArchiveTypeName", "Sách"), Meta("FondName", "Phòng lưu trữ A"), Meta("RecordCollectionNumber", "MLS-01")] },
            new NodeEntity { Id = Record1, ParentId = Collection, Code = "bg001", Name = "Lập trình C#", Type = "filenet-record", Description = "<p>Sách <b>hay</b></p>", CreatedOnDate = new DateTime(2024, 3, 5),
                MetadataObj = [Meta("ArchiveTypeId", Book.ToString(), "Sách"), Meta("RecordCollectionId", Collection.ToString(), "Kho sách chung"), Meta("RecordNumber", "2"), Meta("952d", "2024-03-05")],
                MetadataContentObj = [Meta("100a", "Nguyễn Văn A"), Meta("245a", "Lập trình"), Meta("245b", "C# cơ bản"), Meta("245n", "T.1"), Meta("260a", "Hà Nội"),
                    Meta("260b", "NXB Giáo dục"), Meta("260c", "2020"), Meta("300a", "300 tr."), Meta("082a", "005.133"), Meta("020c", "120000"), Meta("9520", "true")] },
            new NodeEntity { Id = Record2, ParentId = Collection, Code = "bg002", Name = "Kinh tế học", Type = "filenet-record", CreatedOnDate = new DateTime(2024, 4, 1),
                MetadataObj = [Meta("ArchiveTypeId", Thesis.ToString(), "Luận văn"), Meta("RecordCollectionId", Collection.ToString(), "Kho sách chung"), Meta("952d", "2024-04-01")],
                MetadataContentObj = [Meta("110a", "Viện Kinh tế"), Meta("245a", "Kinh tế học"), Meta("260b", "NXB Thống kê"), Meta("260c", "2019")] },
            new NodeEntity { ParentId = Record1, Code = "dkcb-001", Name = "Bản 1", Type = "variant" },
            new NodeEntity { ParentId = Record1, Code = "dkcb-002", Name = "Bản 2", Type = "variant" },
            new NodeEntity { ParentId = Record2, Code = "dkcb-003", Name = "Bản 3", Type = "variant" },
            new NodeEntity { Code = "HD-01", Name = "Hợp đồng 1", Type = "contract",
                MetadataObj = [Meta("TypeGuarantee", "Bảo lãnh ngân hàng"), Meta("BankGuarantee", "VCB"), Meta("CashGuarantee", "1000000"), Meta("TypeContract", "Trọn gói"), Meta("CashContract", "2000000")] });
    }

    [Fact]
    public async Task DetailSheetShowsTheRecordAndAnUnknownIdIsRefused()
    {
        // A GET request with the record id; Download switches to GET when it gets no JSON body.
        var sheet = Sheet(await Download($"CatalogingExportService/GetFileExcel?id={Record1}"));

        // The detail sheet is expected to put the code in A2 and the title, author, archive type
        // and collection in C4 to C7.
        Assert.Equal(("bg001", "Lập trình C#", "Nguyễn Văn A", "Sách", "Kho sách chung"), (sheet.Cell("A2").GetString(), sheet.Cell("C4").GetString(), sheet.Cell("C5").GetString(), sheet.Cell("C6").GetString(), sheet.Cell("C7").GetString()));
        // C17 shows the HTML in Record1's Description as plain text: "<p>Sách <b>hay</b></p>"
        // becomes "Sách hay".
        Assert.Equal(("300 tr.", "Hà Nội | NXB Giáo dục | 2020", "Có 2 tài liệu", "Sách hay"), (sheet.Cell("C10").GetString(), sheet.Cell("C13").GetString(), sheet.Cell("C15").GetString(), sheet.Cell("C17").GetString()));
        // This call goes through _client directly, not Download, because Download asserts success
        // and this request must fail with 400 and NodeNotFound in the body.
        var refused = await _client.GetAsync($"/api/{_factory.ApplicationId}/CatalogingExportService/GetFileExcel?id={Guid.NewGuid()}");
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Contains("NodeNotFound", await refused.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task CatalogingListInExcelAndWordAndTheExcerptInWord()
    {
        var sheet = Sheet(await Download("CatalogingExportService/GetFileExcelCataloging", "{}"));
        var word = WordText(await Download("CatalogingExportService/GetFileWordCataloging", "{}"));
        var excerpt = WordText(await Download("CatalogingExportService/GetExcerptFileWordCataloging", "{}"));

        // Row 2 holds Record1. The title joins 245a, 245b and 245n with spaces, and the place
        // joins 260a, 260b and 260c.
        Assert.Equal(new[] { "1", "Lập trình C# cơ bản T.1", "Nguyễn Văn A", "Hà Nội NXB Giáo dục 2020", "Tổng số tài liệu: 2 \n - Xếp giá/Sẵn sàng cho mượn:2" }, sheet.Row(2).Cells(1, 5).Select(x => x.GetString()));
        // Record2 lacks 245b, 245n and 260a, so the sheet keeps the joining spaces: two spaces
        // after the title and one before the publisher. The Word line at 365 has no such spaces.
        Assert.Equal(new[] { "2", "Kinh tế học  ", "Viện Kinh tế", " NXB Thống kê 2019", "Tổng số tài liệu: 1 \n - Xếp giá/Sẵn sàng cho mượn:1" }, sheet.Row(3).Cells(1, 5).Select(x => x.GetString()));
        // An empty row 4 means exactly two rows are listed; the collection, copies and contract
        // are left out.
        Assert.True(sheet.Row(4).IsEmpty());
        // In WordText's form, each table row is one line and its cells are joined by "|".
        Assert.Contains("\n1|Lập trình C# cơ bản T.1|Nguyễn Văn A|Hà Nội NXB Giáo dục 2020\n2|Kinh tế học|Viện Kinh tế|NXB Thống kê 2019\n", word);
        Assert.Contains("\n1|bg001|Nguyễn Văn A\nLập trình C# cơ bản T.1\nHà Nội NXB Giáo dục 2020\n300 tr.\n005.133\n2|bg002|Viện Kinh tế\nKinh tế học\nNXB Thống kê 2019\n", excerpt);
        // Two calls at once each give the same file as one call.
        Assert.All(await Twice("CatalogingExportService/GetFileExcelCataloging", "{}"), x => Assert.Equal(Cells(sheet), Cells(Sheet(x))));
        Assert.All(await Twice("CatalogingExportService/GetFileWordCataloging", "{}"), x => Assert.Equal(word, WordText(x)));
        Assert.All(await Twice("CatalogingExportService/GetExcerptFileWordCataloging", "{}"), x => Assert.Equal(excerpt, WordText(x)));

        // With the search index out of reach the list fails, instead of coming back empty.
        using var searchDown = _factory.WithWebHostBuilder(x => x.UseSetting("ElasticSearchSettings:ElasticSearchUrl", "http://127.0.0.1:9/"));
        // This uses a raw PostAsync on the changed host's own client, because Download would
        // assert success.
        Assert.False((await searchDown.CreateClient().PostAsync($"/api/{_factory.ApplicationId}/CatalogingExportService/GetFileExcelCataloging", Json("{}"))).IsSuccessStatusCode);
    }

    [Fact]
    public async Task IndividualRegisterInExcelAndWord()
    {
        var sheet = Sheet(await Download("CatalogingExportService/GetFileExcelIndividual", "{}"));
        var word = WordText(await Download("CatalogingExportService/GetFileWordIndividual", "{}"));

        Assert.Equal(("NĂM 20..", "Ngày vào sổ", "Môn loại"), (sheet.Cell("B1").GetString(), sheet.Cell("A2").GetString(), sheet.Cell("K2").GetString()));
        // Row 4 is the first data row. Record1's 952d "2024-03-05" shows as "05/03/2024", the code
        // "bg001" as "BG001", and the author in capitals before the title. Column K shows 082a
        // "005.133" only as "005".
        Assert.Equal(new[] { "05/03/2024", "BG001", "NGUYỄN VĂN A. Lập trình C# cơ bản T.1", "", "", "", "Hà Nội", "2020", "120000", "", "005" }, sheet.Row(4).Cells(1, 11).Select(x => x.GetString()));
        Assert.Equal(new[] { "01/04/2024", "BG002", "Kinh tế học" }, sheet.Row(5).Cells(1, 3).Select(x => x.GetString()));
        // In the Word register, the class-number cell is "005.133/" for Record1 and just "/" for
        // Record2, which has no 082a.
        Assert.Contains("\nbg001|Lập trình C#|2020|NXB Giáo dục|005.133/|Tài liệu sẵn sàng cho mượn\nbg002|Kinh tế học|2019|NXB Thống kê|/|Tài liệu không sẵn sàng cho mượn\n", word);
        Assert.All(await Twice("CatalogingExportService/GetFileExcelIndividual", "{}"), x => Assert.Equal(Cells(sheet), Cells(Sheet(x))));
        Assert.All(await Twice("CatalogingExportService/GetFileWordIndividual", "{}"), x => Assert.Equal(word, WordText(x)));

        // A record without 952d, 260a or parent, as the news import makes them, has empty cells for them.
        var undated = Guid.NewGuid();
        await using var scope = _factory.Services.CreateAsyncScope();
        // The new Guid is used both as the application id here and in the route. So bg003 is the
        // only record in its application, and the shared application's lists stay unchanged.
        await scope.ServiceProvider.GetRequiredService<INodeService>().SaveAsync(undated, new[] { new NodeEntity { Code = "bg003", Name = "Vật lý", Type = "filenet-record", MetadataContentObj = [Meta("245a", "Vật lý")] } }, false, new RequestUser());
        var register = await _client.PostAsync($"/api/{undated}/CatalogingExportService/GetFileExcelIndividual", Json("{}"));
        // Row 4 is again the first data row; its date cell is empty because bg003 has no 952d.
        Assert.Equal(new[] { "", "BG003", "Vật lý" }, Sheet(await register.EnsureSuccessStatusCode().Content.ReadAsByteArrayAsync()).Row(4).Cells(1, 3).Select(x => x.GetString()));
    }

    [Fact]
    public async Task IndexedRecordsByAuthorCategoryAndCollectionAndNoHitGivesTheBlankForm()
    {
        // With the $$ raw string, single braces are plain JSON and {{ }} marks interpolation.
        var query = $$"""{"ApplicationId":"{{_factory.ApplicationId}}","ObjectType":"filenet-record","CurrentPage":1,"PageSize":50}""";
        var report = Sheet(await Download("CatalogingReportService/GetFileExcel", query));
        var author = Sheet(await Download("DocumentAuthorService/GetFileExcel", "{}"));
        var category = Sheet(await Download("DocumentCategoryService/GetFileExcel", query));
        // Replacing the object type with "none" matches no record. The sheet must still have its
        // header (A1 "Mã tài liệu") and no data in row 2.
        var none = Sheet(await Download("DocumentCategoryService/GetFileExcel", query.Replace("filenet-record", "none")));

        // The report capitalizes the codes, but the category sheet at 410 keeps "bg002" as stored
        // and leaves the third cell empty for Record2.
        Assert.Equal(new[] { "BG001", "Lập trình C#", "Nguyễn Văn A", "Sách", "Kho sách chung" }, report.Row(2).Cells(1, 5).Select(x => x.GetString()));
        Assert.Equal(new[] { "BG002", "Kinh tế học", "Viện Kinh tế", "Luận văn", "Kho sách chung" }, report.Row(3).Cells(1, 5).Select(x => x.GetString()));
        Assert.Equal(new[] { "BG001", "Lập trình C#", "Nguyễn Văn A", "NXB Giáo dục" }, author.Row(2).Cells(1, 4).Select(x => x.GetString()));
        Assert.Equal(new[] { "bg002", "Kinh tế học", "", "Luận văn" }, category.Row(3).Cells(1, 4).Select(x => x.GetString()));
        Assert.True(report.Row(4).IsEmpty() && author.Row(4).IsEmpty() && category.Row(4).IsEmpty());
        Assert.Equal("Mã tài liệu", none.Cell("A1").GetString());
        Assert.True(none.Row(2).IsEmpty());
        // Two calls at once each give the same sheet as one call.
        Assert.All(await Twice("CatalogingReportService/GetFileExcel", query), x => Assert.Equal(Cells(report), Cells(Sheet(x))));
        Assert.All(await Twice("DocumentAuthorService/GetFileExcel", "{}"), x => Assert.Equal(Cells(author), Cells(Sheet(x))));
        Assert.All(await Twice("DocumentCategoryService/GetFileExcel", query), x => Assert.Equal(Cells(category), Cells(Sheet(x))));

        // With the search index out of reach the report fails, instead of coming back empty.
        using var searchDown = _factory.WithWebHostBuilder(x => x.UseSetting("ElasticSearchSettings:ElasticSearchUrl", "http://127.0.0.1:9/"));
        Assert.False((await searchDown.CreateClient().PostAsync($"/api/{_factory.ApplicationId}/CatalogingReportService/GetFileExcel", Json(query))).IsSuccessStatusCode);

        // More than 999 records (put straight into the index, which is all this export reads): the author list holds every one.
        var many = Guid.NewGuid();
        // The _bulk body is NDJSON: an action line and a source line for each of the 1000
        // documents. The codes run from "m0000" to "m0999", with D4 padding to four digits.
        var bulk = string.Concat(Enumerable.Range(0, 1000).Select(i => $"{{\"index\":{{\"_id\":\"{Guid.NewGuid()}\"}}}}\n" +
            $"{{\"objectType\":\"filenet-record\",\"additionProperties\":{{\"Code\":\"m{i:D4}\",\"ApplicationId\":\"{many}\",\"CreatedOnDate\":\"2024-01-01\"}}}}\n"));
        // The index address is the configured search URL followed by the factory's Database name.
        // refresh=true makes the documents searchable before the export runs.
        var index = _factory.Services.GetRequiredService<IConfiguration>()["ElasticSearchSettings:ElasticSearchUrl"] + _factory.Database;
        (await new HttpClient().PostAsync(index + "/_bulk?refresh=true", new StringContent(bulk, Encoding.UTF8, "application/x-ndjson"))).EnsureSuccessStatusCode();
        var all = Sheet(await (await _client.PostAsync($"/api/{many}/DocumentAuthorService/GetFileExcel", Json("{}"))).EnsureSuccessStatusCode().Content.ReadAsByteArrayAsync());
        // Row 1 is the header, so 1000 rows run from A2 ("M0000") to A1001 ("M0999"). The codes
        // appear capitalized and in code order, and the empty row 1002 means nothing comes after
        // them.
        Assert.Equal(("M0000", "M0999"), (all.Cell("A2").GetString(), all.Cell("A1001").GetString()));
        Assert.True(all.Row(1002).IsEmpty());
    }

    [Fact]
    public async Task SearchResultsInExcelAndWord()
    {
        var query = $$"""{"ApplicationId":"{{_factory.ApplicationId}}","ObjectType":"filenet-record"}""";
        var sheet = Sheet(await Download("ExportDocumentNodeSearchService/GetFileExcelDocumentFile", query));
        var word = WordText(await Download("ExportDocumentNodeSearchService/GetFileWordDocumentFile", query));

        // Data starts at row 3 here, and the dates come from CreatedOnDate.
        Assert.Equal(new[] { "Lập trình C#", "", "", "05/03/2024", "-" }, sheet.Row(3).Cells(1, 5).Select(x => x.GetString()));
        Assert.Equal(new[] { "Kinh tế học", "", "", "01/04/2024", "-" }, sheet.Row(4).Cells(1, 5).Select(x => x.GetString()));
        Assert.True(sheet.Row(5).IsEmpty());
        Assert.Contains("\nLập trình C#|||05/03/2024|-\nKinh tế học|||01/04/2024|-\n", word);
        // Two exports at once each work on a copy of their own.
        var sheets = await Twice("ExportDocumentNodeSearchService/GetFileExcelDocumentFile", query);
        var words = await Twice("ExportDocumentNodeSearchService/GetFileWordDocumentFile", query);
        // Only rows 3 to 5, columns 1 to 5, are compared, not the whole sheet.
        Assert.All(sheets, x => Assert.Equal(sheet.Rows(3, 5).Select(r => r.Cells(1, 5).Select(c => c.GetString())), Sheet(x).Rows(3, 5).Select(r => r.Cells(1, 5).Select(c => c.GetString()))));
        Assert.All(words, x => Assert.Equal(word, WordText(x)));
    }

    [Fact]
    public async Task FilenetRecordCollectionsInExcelAndWord()
    {
        const string query = """{"Type":"filenet-record-collection","CurrentPage":1,"PageSize":20}""";
        var sheet = Sheet(await Download("LibraryReportService/ExportFileExcelFileNetRecored", query));
        var word = WordText(await Download("LibraryReportService/ExportFileWordFileNetRecored", query));

        // "05/03/2024" is the collection's CreatedOnDate. "Đã tiếp nhận" is what the sheet is
        // expected to show for StatusEnum.Reviewed, and "MLS-01" comes from
        // RecordCollectionNumber.
        var row = new[] { "Kho sách chung", "Sách", "Phòng lưu trữ A", "0", "MLS-01", "05/03/2024", "Đã tiếp nhận" };
        Assert.Equal(row, sheet.Row(2).Cells(1, 7).Select(x => x.GetString()));
        Assert.True(sheet.Row(3).IsEmpty());
        // The Word table row is expected to hold the same cells, joined by "|" as WordText writes
        // them.
        Assert.Contains(string.Join("|", row), word);
        // Two exports at once each fill a working copy of their own.
        var twice = await Twice("LibraryReportService/ExportFileWordFileNetRecored", query);
        Assert.All(twice, x => Assert.Equal(word, WordText(x)));
    }

    [Fact]
    public async Task ContractsInExcelAndWord()
    {
        const string query = """{"Type":"contract"}""";
        var sheet = Sheet(await Download("LibraryContract/GetFileExcelContract", query));
        var word = WordText(await Download("LibraryContract/GetFileWordContract", query));

        Assert.Equal("HD-01", sheet.Cell("A3").GetString());
        // Each guarantee field has its own line. Fields the contract lacks keep their label with
        // an empty value, and the amount comes from CashGuarantee.
        Assert.Equal("Hình thức: Bảo lãnh ngân hàng\nNgân hàng bảo lãnh: VCB\nSố chứng thư bảo lãnh: \nNgày hết hạn chứng thư: \nTỉ lệ: \nSố tiền: 1000000", sheet.Cell("B3").GetString());
        // Only the start and end of C3 are checked; they come from TypeContract and CashContract.
        Assert.StartsWith("Hình thức hợp đồng: Trọn gói\n", sheet.Cell("C3").GetString());
        Assert.EndsWith("Số tiền hợp đồng: 2000000", sheet.Cell("C3").GetString());
        Assert.Contains("HD-01|Hình thức: Bảo lãnh ngân hàng\nNgân hàng bảo lãnh: VCB\n", word);
        // Two exports at once each work on a copy of their own.
        var sheets = await Twice("LibraryContract/GetFileExcelContract", query);
        var words = await Twice("LibraryContract/GetFileWordContract", query);
        // For the sheets, only B3 is compared.
        Assert.All(sheets, x => Assert.Equal(sheet.Cell("B3").GetString(), Sheet(x).Cell("B3").GetString()));
        Assert.All(words, x => Assert.Equal(word, WordText(x)));
    }

    [Fact]
    public async Task DocumentLoansAreCountedPerCopyAndNoLoanGivesTheBlankForm()
    {
        using (var scope = _factory.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<SLibraryDbContext>();
            // dkcb-001 is borrowed twice, dkcb-003 once, and dkcb-002 only returned. These rows
            // stay in the shared database once the test ends.
            foreach (var (copy, type) in new[] { ("dkcb-003", "borrow"), ("dkcb-001", "borrow"), ("dkcb-001", "borrow"), ("dkcb-002", "return") })
            {
                db.OrderLineItems.Add(new BaseOrderLineItemEntity { Id = Guid.NewGuid(), ApplicationId = _factory.ApplicationId, ItemId = copy, ItemName = "Sách " + copy, CustomerName = "Trần B",
                    MetadataContentObjs = [Meta("Type", type), Meta("082a", "005"), Meta("082b", "N")] });
            }
            db.SaveChanges();
        }

        var sheet = Sheet(await Download("LibraryReportService/GetFileExcelNumberOfDocumentLoans", """{"MetaDataQueries":[{}]}"""));
        // No loan has 082a equal to 999. The sheet still comes back with its title in A1 and no
        // data.
        var blank = Sheet(await Download("LibraryReportService/GetFileExcelNumberOfDocumentLoans",
            """{"MetaDataQueries":[{"Filters":[{"FieldName":"082a","Compare":[{"FieldValues":"999","FieldOperator":"EQ"}]}]}]}"""));

        // The name joins ItemName and CustomerName with " - ", and the class joins 082a and 082b
        // with " / ". dkcb-001 counts 2, comes first although dkcb-003 was added first, and
        // dkcb-002 is missing because its only line is a return.
        Assert.Equal(new[] { "1", "dkcb-001", "Sách dkcb-001 - Trần B", "005 / N", "2" }, sheet.Row(3).Cells(1, 5).Select(x => x.GetString()));
        Assert.Equal(new[] { "2", "dkcb-003", "Sách dkcb-003 - Trần B", "005 / N", "1" }, sheet.Row(4).Cells(1, 5).Select(x => x.GetString()));
        Assert.True(sheet.Row(5).IsEmpty());
        Assert.Equal("THỐNG KÊ LƯỢT MƯỢN TÀI LIỆU", blank.Cell("A1").GetString());
        // Two exports at once each fill a working copy of their own.
        var twice = await Twice("LibraryReportService/GetFileExcelNumberOfDocumentLoans", """{"MetaDataQueries":[{}]}""");
        // The range A1:E5 is compared as one joined string, so the titles and the empty row 5 are
        // included.
        Assert.All(twice, x => Assert.Equal(string.Join("|", sheet.Range("A1:E5").Cells().Select(c => c.GetString())), string.Join("|", Sheet(x).Range("A1:E5").Cells().Select(c => c.GetString()))));
    }

    [Fact]
    public async Task FolderComesBackAsAZipOfItsFilesFetchedFromStorage()
    {
        // The job fetches each file over real HTTP, so this program listens on a loopback port.
        await using var factory = new SLibraryFactory();
        // Port 0 lets the operating system choose a free port. The client's BaseAddress, used at
        // 529, then points at that real server.
        factory.UseKestrel(0);
        factory.StartServer();
        var client = factory.CreateClient();
        Directory.CreateDirectory(factory.StoragePath);
        var folder = Guid.NewGuid();
        // The folder code takes the first eight hex digits of its Guid. This code names the root
        // of the zip entries, as checked at 537.
        var files = new List<NodeEntity> { new() { Id = folder, Code = "thumuc-" + folder.ToString("N")[..8], Name = "Thư mục", Type = "folder", NodeTypeObj = NodeTypeEnum.Folder } };
        foreach (var name in new[] { "a.txt", "b.txt" })
        {
            File.WriteAllText(Path.Combine(factory.StoragePath, name), "nội dung " + name);
            files.Add(new NodeEntity { ParentId = folder, Code = name, Name = name, Type = "file", NodeTypeObj = NodeTypeEnum.File,
                FileMetadataObject = new NodeFileMetadata { AbsoluteUri = new Uri(client.BaseAddress, "storage/" + name).ToString() } });
        }
        SaveNodes(factory, files.ToArray());

        // These are the directories present before the exports. The check at 546 requires the same
        // set afterwards.
        var folders = Directory.GetDirectories(".");
        // Two exports of the folder at once, each building it in a working directory of its own.
        var responses = await Task.WhenAll(Enumerable.Range(0, 2).Select(_ => client.PostAsync($"/api/{factory.ApplicationId}/ExportDocumentNodeSearchService/GetFolderDocument", Json($$"""{"Id":"{{folder}}"}"""))));

        var root = files[0].Code;
        foreach (var response in responses)
        {
            response.EnsureSuccessStatusCode();
            using var zip = new ZipArchive(await response.Content.ReadAsStreamAsync());
            // Order() sorts the entry names, since the order inside the zip is not fixed. The list
            // holds the folder entry and both files.
            Assert.Equal(new[] { root + "/", root + "/a.txt", root + "/b.txt" }, zip.Entries.Select(x => x.FullName).Order());
            Assert.Equal("nội dung b.txt", new StreamReader(zip.GetEntry(root + "/b.txt").Open()).ReadToEnd());
        }
        // The working directories are gone once the zips are made.
        Assert.Equal(folders, Directory.GetDirectories("."));
    }

    /// <summary>
    /// text fills FieldValueTexts, the shown name for a value such as an ArchiveTypeId.
    /// </summary>
    private static MetaField Meta(string name, string value, string text = null) => new() { Id = Guid.NewGuid(), FieldName = name, FieldValues = value, FieldValueTexts = text };

    private static void SaveNodes(SLibraryFactory factory, params NodeEntity[] nodes)
    {
        using var scope = factory.Services.CreateScope();
        // GetResult blocks until the save finishes, because the constructor that calls this cannot
        // await.
        scope.ServiceProvider.GetRequiredService<INodeService>().SaveAsync(factory.ApplicationId, nodes, true, new RequestUser()).GetAwaiter().GetResult();
    }

    private static StringContent Json(string json) => new(json, Encoding.UTF8, "application/json");

    private async Task<byte[]> Download(string route, string json = null)
    {
        var url = $"/api/{_factory.ApplicationId}/{route}";
        // With no JSON the request is a GET; with JSON it is a POST with that body.
        var request = new HttpRequestMessage(json == null ? HttpMethod.Get : HttpMethod.Post, url) { Content = json == null ? null : Json(json) };
        // Each request sends a fresh X-User-Id.
        request.Headers.Add("X-User-Id", Guid.NewGuid().ToString());
        var response = await _client.SendAsync(request);
        // The response body is the assert message, so a failing export shows the server's error.
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        return await response.Content.ReadAsByteArrayAsync();
    }

    /// <summary>
    /// Worksheet(1) is the exported sheet, since XlsWorkbook.SaveAs moves its note sheet to the
    /// last position.
    /// </summary>
    private static IXLWorksheet Sheet(byte[] bytes) => new XLWorkbook(new MemoryStream(bytes)).Worksheet(1);

    private static string Cells(IXLWorksheet sheet) => string.Join("|", sheet.CellsUsed().Select(x => x.Address + "=" + x.GetString()));

    /// <summary>The route called twice at once; both calls must succeed.</summary>
    private async Task<byte[][]> Twice(string route, string json) => await Task.WhenAll(Download(route, json), Download(route, json));

    /// <summary>
    /// The document's paragraphs, one a line; the cells of a table row joined by "|", a break as "\n".
    /// </summary>
    private static string WordText(byte[] bytes)
    {
        using var zip = new ZipArchive(new MemoryStream(bytes));
        var xml = new StreamReader(zip.GetEntry("word/document.xml").Open()).ReadToEnd();
        // Each <w:br/> becomes "\n". A paragraph end just before a cell end is dropped, so a
        // cell's last paragraph adds no line break; the paragraphs before it still do. So "Nguyễn
        // Văn A", the title and the rest of a record appear on separate lines within one excerpt
        // cell.
        xml = Regex.Replace(Regex.Replace(xml, "<w:br ?/>", "\n"), "</w:p>(?=</w:tc>)", "");
        // Cell ends become "|", and row ends and the remaining paragraph ends become "\n". A row
        // with cells "1" and "bg001" becomes "1|bg001|\n".
        xml = xml.Replace("</w:tc>", "|").Replace("</w:tr>", "\n").Replace("</w:p>", "\n");
        // After tags are removed and entities decoded, the "|" before each line end is dropped, so
        // "1|bg001|\n" ends as "1|bg001\n".
        return WebUtility.HtmlDecode(Regex.Replace(xml, "<[^>]+>", "")).Replace("|\n", "\n");
    }
}
