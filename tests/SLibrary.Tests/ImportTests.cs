/*
 * Integration tests that drive the application's spreadsheet import and export routes through the
 * test host's HTTP client. They build workbooks in memory with ClosedXML, upload them, and read
 * the answers back as worksheets, JSON or plain strings; the tests treat "-1" as a refused file.
 * The constructor seeds lookup categories and one record collection. Later imports resolve names
 * such as the archive type, organisation and collection against those rows. Imports that finish in
 * the background are awaited by polling through Until and Nodes, each read opening its own service
 * scope.
 */
using System.Net;
using System.Text;
using ClosedXML.Excel;
using GALREVAN.BaseService.Entities;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SLibrary.DB;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace SLibrary.Tests;

/// <summary>
/// The workbook imports through their routes, on uploads built here, over one archive type ("Sách"),
/// one fond, one organisation and one record collection.
/// </summary>
public class ImportTests : IClassFixture<SLibraryFactory>
{
    /// <summary>
    /// Static, so every instance of the class sees the id that the first constructor stored on the
    /// seeded collection node; test 2 compares a saved record's ParentId with it.
    /// </summary>
    private static readonly Guid CollectionId = Guid.NewGuid();
    private readonly SLibraryFactory _factory;
    private readonly HttpClient _client;

    /// <summary>
    /// xUnit builds a new instance for every test, so the seeding is guarded and runs only while no
    /// category exists for the factory's application id.
    /// </summary>
    public ImportTests(SLibraryFactory factory)
    {
        _factory = factory;
        _client = factory.CreateClient();
        using var scope = factory.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<SLibraryDbContext>();
        if (!db.BaseCategories.Any(x => x.ApplicationId == factory.ApplicationId))
        {
            // The two reader-type rows differ in status (1 and 0) and order (1 and 2); the first
            // test expects them exported as the two state captions in that order.
            db.BaseCategories.AddRange(Category("filenet-archive-type", "SYSTEM_ID_01", "Sách", 1, 1),
                Category("filenet-archival-fond", "PLT01", "THƯ VIỆN SỐ", 1, 1),
                Category("ORGANIZATION", "ORG1", "Thư viện trung tâm", 1, 1),
                Category("reader-type", "SV", "Sinh viên", 1, 1),
                Category("reader-type", "GV", "Giảng viên", 2, 0));
            db.Nodes.Add(new NodeEntity { Id = CollectionId, ApplicationId = factory.ApplicationId, Code = "BST01", Name = "Bộ sưu tập A", Type = "filenet-record-collection" });
            db.SaveChanges();
        }
    }

    [Fact]
    public async Task CategoryTypeExportsAndImportsItsEdits()
    {
        // The same export is read again after each import to see what the database now holds.
        var exported = "CategoryManagementService/GetFile?type=reader-type";
        // Rows 2 to 3, five columns each joined with "|"; row 1 of the export is the caption row.
        Assert.Equal(new[] { "SV|Sinh viên|Sinh viên|1|Đang hoạt động", "GV|Giảng viên|Giảng viên|2|Không hoạt động" },
            Rows(Sheet(await Get(exported)), 2, 3, 5));
        // Exports and the blank form at once each work on a copy of their own.
        var atOnce = await Task.WhenAll(Get(exported), Get(exported), Get("CategoryManagementService/GetTemplateFile"));
        // The two identical exports ran concurrently, so equal rows 1 to 5 show neither corrupted
        // the other's workbook.
        Assert.Equal(Rows(Sheet(atOnce[0]), 1, 3, 5), Rows(Sheet(atOnce[1]), 1, 3, 5));
        Assert.Equal("Mã|Tên|Tên hiển thị|Thứ tự|Trạng thái", Rows(Sheet(atOnce[2]), 1, 1, 5)[0]);

        var header = new object[] { "Mã", "Tên", "Tên hiển thị", "Thứ tự", "Trạng thái" };
        // Answers "2" for two rows: SV is matched by code and updated, and HV is added. The order
        // "3" given as text and the status with surrounding spaces and mixed case are both
        // accepted, as the expected export shows.
        Assert.Equal("2", await Upload("CategoryManagementService/ImportByFileExcel?type=reader-type", header,
            new object[] { "SV", "Sinh viên K1", "Sinh viên K1", 5, "Không hoạt động" },
            new object[] { "HV", "Học viên", "Học viên", "3", " Đang Hoạt Động " }));
        // Sorted by order, not by code: GV (2), HV (3), SV (5).
        var edited = new[] { "GV|Giảng viên|Giảng viên|2|Không hoạt động", "HV|Học viên|Học viên|3|Đang hoạt động", "SV|Sinh viên K1|Sinh viên K1|5|Không hoạt động" };
        Assert.Equal(edited, Rows(Sheet(await Get(exported)), 2, 4, 5));

        // One row without its display name refuses the whole file.
        Assert.Equal("-1", await Upload("CategoryManagementService/ImportByFileExcel?type=reader-type", header,
            new object[] { "GV", "Giảng viên mới", "Giảng viên mới", 1, "Đang hoạt động" },
            new object[] { "KH", "Khách", null, 9, "Đang hoạt động" }));
        // Unchanged after the refused file, so the valid GV row in it was not applied either.
        Assert.Equal(edited, Rows(Sheet(await Get(exported)), 2, 4, 5));
    }

    [Fact]
    public async Task CatalogueRecordsAreSavedInTheBackgroundAndAnUploadIsMarkedUp()
    {
        // A title row sits above the captions, so data starts on sheet row 3, which fixes the cell
        // addresses the validation checks below.
        object[] title = { "Danh sách biểu ghi" };
        object[] header = { "STT", "Mã biểu ghi", "Nhan đề", "Loại hình tài liệu", "Kho tài liệu", "Mục lục hồ sơ", "Mục lục phụ", "Tóm tắt mô tả", "Mô tả tài liệu" };
        object[][] rows =
        {
            title, header,
            new object[] { 1, "BG001", "Lập trình C#", "Sách", "Thư viện trung tâm", "Bộ sưu tập A", null, "Tóm tắt 1", "Mô tả 1" },
            new object[] { 2, "BG002", "Cơ sở dữ liệu", "Sách", "Thư viện trung tâm", "Bộ sưu tập A", "Bộ sưu tập A", "Tóm tắt 2", "Mô tả 2" },
        };
        // The answer is "1" rather than a row count, and the records reach the database later,
        // hence the polling that follows.
        Assert.Equal("1", await Upload("CatalogingExportService/ImportByFileExcel", rows));

        // Until polls every 500 ms until both codes are present.
        var saved = await Until(() => Nodes(x => x.Type == "filenet-record" && (x.Code == "BG001" || x.Code == "BG002")), x => x.Count == 2);
        var record = saved.Single(x => x.Code == "BG002");
        Assert.Equal(("Cơ sở dữ liệu", "Mô tả 2", CollectionId), (record.Name, record.Description, record.ParentId.Value));
        // ShortDescription and RecordCollectionExtraId are compared by stored value, the rest by
        // display text. The extra collection is stored as a JSON array holding the collection's
        // id, resolved from its name.
        Assert.Equal(new[] { "ArchiveTypeId=Sách", "OrganizationId=Thư viện trung tâm", "RecordCollectionId=Bộ sưu tập A", "ShortDescription=Tóm tắt 2", $"RecordCollectionExtraId=[\"{CollectionId}\"]" },
            record.MetadataObj.Select(x => x.FieldName + "=" + (x.FieldName.StartsWith("Short") || x.FieldName.EndsWith("ExtraId") ? x.FieldValues : x.FieldValueTexts)));

        // The same codes again are refused as a whole.
        Assert.Equal("-1", await Upload("CatalogingExportService/ImportByFileExcel", rows));

        // The validation route answers with the uploaded workbook, its bad cells carrying
        // comments. With the title on row 1 and captions on row 2, the first data row is 3: the
        // existing code BG001 marks B3, and the second data row (row 4) gets C4 for the empty
        // title and D4 for the unknown type.
        var checkedSheet = Sheet(await UploadBytes("CatalogingExportService/ValidateFileExcel", title, header,
            new object[] { 1, "BG001", "Lập trình C#", "Sách", "Thư viện trung tâm", "Bộ sưu tập A" },
            new object[] { 2, "BG009", null, "Tạp chí", "Thư viện trung tâm", "Bộ sưu tập A" },
            new object[] { 3, "BG010", "Giải tích", "Sách", "Thư viện trung tâm", "Bộ sưu tập A" }));
        Assert.Equal(new[] { "B3: Mã biểu ghi đã tồn tại !!", "C4: Không để trống !!", "D4: Không tìm thấy: Tạp chí" },
            checkedSheet.CellsUsed(XLCellsUsedOptions.Comments).Where(x => x.HasComment).Select(x => $"{x.Address}: {x.GetComment().Text}"));
        // A blank row inside the data does not keep the rows below it from being checked.
        var gapSheet = Sheet(await UploadBytes("CatalogingExportService/ValidateFileExcel", title, header,
            new object[] { 1, "BG010", "Giải tích", "Sách", "Thư viện trung tâm", "Bộ sưu tập A" },
            new object[0],
            new object[] { 2, "BG011", "Báo sáng", "Báo", "Thư viện trung tâm", "Bộ sưu tập A" }));
        Assert.Contains("D5: Không tìm thấy: Báo", gapSheet.CellsUsed(XLCellsUsedOptions.Comments).Where(x => x.HasComment).Select(x => $"{x.Address}: {x.GetComment().Text}"));
    }

    [Fact]
    public async Task FileNetRecordCollectionsImportAndRecordsExportAsCards()
    {
        object[] header = { "Tên", "Loại hình", "Kho", "Đơn vị", "Mã", "Ngày tạo", "Trạng thái" };
        // No title row here: captions on row 1, data from row 2. The row without a code is still
        // counted among the two imported.
        Assert.Equal("2", await Upload("ImportFileNetRecordService/ImportFileNetRecordFile", header,
            new object[] { "Bộ sưu tập B", "Sách", "THƯ VIỆN SỐ", "Khoa CNTT", "BST02", "05/03/2024", "Đã tiếp nhận" },
            new object[] { "Bộ sưu tập C", "Sách", "THƯ VIỆN SỐ", "Khoa CNTT", null, "06/03/2024", "Chờ tiếp nhận" }));
        var collection = (await Nodes(x => x.Name == "Bộ sưu tập B")).Single();
        // The date cell is read day first, as the expected DateTime shows, and this status caption
        // maps to StatusEnum.Approved.
        Assert.Equal(("BST02", new DateTime(2024, 3, 5), GALREVAN.Framework.Entities.Enums.StatusEnum.Approved), (collection.Code, collection.CreatedOnDate.Value, collection.StatusObj));
        // Fields whose names end in "Id" are skipped. The fond code PLT01 comes from the seeded
        // fond found by its name.
        Assert.Equal("FondName=THƯ VIỆN SỐ|FondCode=PLT01|ArchiveTypeName=Sách",
            string.Join("|", collection.MetadataObj.Where(x => !x.FieldName.EndsWith("Id")).Select(x => x.FieldName + "=" + x.FieldValues)));

        // An empty required cell (the date) refuses the file.
        Assert.Equal("-1", await Upload("ImportFileNetRecordService/ImportFileNetRecordFile", header,
            new object[] { "Bộ sưu tập D", "Sách", "THƯ VIỆN SỐ", "Khoa CNTT", "BST04", null, "Đã tiếp nhận" }));
        // The refused file stored no node at all.
        Assert.Empty(await Nodes(x => x.Name == "Bộ sưu tập D"));

        // The second record has no MARC fields, as the catalogue import leaves them: its card is blank.
        var record = await SaveRecord("PH001", "852j=Kho A; Kho B", "245a=Toán cao cấp", "100a=Nguyễn Văn A", "260b=NXB Giáo dục", "082a=510", "082b=NG-A");
        var bare = await SaveRecord("PH002");
        // Both record ids are asked for in one query, one card per record.
        var cardsQuery = $"{{\"PageSize\":10,\"ListIds\":[\"{record}\",\"{bare}\"]}}";
        var cards = Sheet(await Post("ImportFileNetRecordService/ExportFilePhichOfFileNetRecord", cardsQuery));
        var cardsAtOnce = await Task.WhenAll(Post("ImportFileNetRecordService/ExportFilePhichOfFileNetRecord", cardsQuery), Post("ImportFileNetRecordService/ExportFilePhichOfFileNetRecord", cardsQuery));
        // Rows 1 to 7 of the two concurrent answers must match the single answer, so the card
        // export does not share a workbook between requests.
        Assert.All(cardsAtOnce, x => Assert.Equal(Rows(cards, 1, 7, 5), Rows(Sheet(x), 1, 7, 5)));
        // A1 shows the 852j value split at "; " into lines. C1 holds the author upper-cased, then
        // the title and publisher. C2 and C3 carry 082a and 082b. A5 and C6 are blank, consistent
        // with the bare record having no fields.
        Assert.Equal(new[] { "Kho A\nKho B", "\nNGUYỄN VĂN A\n     Toán cao cấp  NXB Giáo dục", "510", "NG-A", "", "" },
            new[] { "A1", "C1", "C2", "C3", "A5", "C6" }.Select(x => cards.Cell(x).GetString()));
        // TrimEnd drops only trailing spaces, so the two line breaks in C5 remain; C6 is merged
        // across C6:E6.
        Assert.Equal(("\n\n", "C6:E6"), (cards.Cell("C5").GetString().TrimEnd(' '), cards.Cell("C6").MergedRange().RangeAddress.ToString()));
        // An id that matches no record gives 400 with the JSON string "Not Found" as its body.
        var none = await _client.PostAsync(Route("ImportFileNetRecordService/ExportFilePhichOfFileNetRecord"), Json($"{{\"PageSize\":10,\"ListIds\":[\"{Guid.NewGuid()}\"]}}"));
        Assert.Equal((HttpStatusCode.BadRequest, "\"Not Found\""), (none.StatusCode, await none.Content.ReadAsStringAsync()));
    }

    [Fact]
    public async Task DocumentDataAreReadForTheRecordsTheWorkbookNames()
    {
        // 100a and 110a are expected to come back joined with ", " as AuthorNames.
        var record = await SaveRecord("DD001", "245a=Vật lý đại cương", "100a=Trần B", "110a=Viện Vật lý");
        await SaveRecord("DD002", "245a=Hóa học");
        // A blank row inside the data does not cut off the rows below it.
        var answer = await Upload($"AdditionalManagementService/ReadDocumentDataFromExcel?actorId={Guid.NewGuid()}",
            new object[] { "Mã", "Số lượng", "Giá", "Chiết khấu" },
            new object[] { "DD001", 3, 120000, 10 },
            new object[] { "DD001", 9, 1, 1 },
            new object[] { "KHONGCO", 2, 1, 1 },
            new object[0],
            new object[] { "DD002", 1, 50000, 0 });
        // Sorted by code, items[0] is the first DD001 row, with quantity 3. Because Last is DD002,
        // which sorts before KHONGCO, the unknown code is not in the answer.
        var items = JArray.Parse(answer).OrderBy(x => (string)x["Code"]).ToList();
        Assert.Equal(new[] { $"{record}|DD001|Vật lý đại cương|Trần B, Viện Vật lý|Sách|3|120000|10", "DD002|Hóa học|1|50000" },
            new[] { string.Join("|", new[] { "Id", "Code", "Name", "AuthorNames", "ArchiveTypeName", "Quantity", "PlacedPrice", "Discount" }.Select(x => items[0][x])),
                string.Join("|", new[] { "Code", "Name", "Quantity", "PlacedPrice" }.Select(x => items.Last()[x])) });
    }

    [Fact]
    public async Task NewsNodesImportFromTheTemplateAndExport()
    {
        // The route answers JSON with a DownloadUrl; only its path is requested, so the call stays
        // on the in-memory test server.
        var template = JObject.Parse(await Text("LibraryNodeImportExportService/ExportTemplateAsync"));
        using var workbook = new XLWorkbook(new MemoryStream(await _client.GetByteArrayAsync(new Uri((string)template["DownloadUrl"]).AbsolutePath)));
        var sheet = workbook.Worksheet(1);
        Assert.Equal("Nhan đề", sheet.Cell("B1").GetString());
        // Data starts at B3, below the captions. The empty third value is the code column, which
        // the import fills with a number, as checked below.
        sheet.Cell("B3").InsertData(new[] { new object[] { "Tin tức một", "", "Nguyễn Văn A", "NXB Trẻ", "120", "005.1", "Sách", "Tóm tắt một", "lập trình", "Đã số hóa" } });
        sheet.Cell("B4").InsertData(new[] { new object[] { "Tin tức hai", "", "Trần B", "NXB Giáo dục", "80", "510", "Tạp chí", "Tóm tắt hai", "toán", "Chưa số hóa" } });
        var upload = new MemoryStream();
        workbook.SaveAs(upload);

        // The same bytes named with the .xls extension are refused with 400 "InvalidFormat", so
        // the extension is checked.
        var bad = await _client.PostAsync(Route("LibraryNodeImportExportService/ImportAsync?metaContentType=news"), Form(upload.ToArray(), "news.xls"));
        Assert.Equal((HttpStatusCode.BadRequest, "\"InvalidFormat\""), (bad.StatusCode, await bad.Content.ReadAsStringAsync()));
        // Accepted uploads answer with a job description rather than the nodes; the nodes appear
        // once the "ImportNodes" job has run.
        var queued = await _client.PostAsync(Route("LibraryNodeImportExportService/ImportAsync?metaContentType=news"), Form(upload.ToArray(), "news.xlsx"));
        Assert.Equal("ImportNodes", (string)JObject.Parse(await queued.Content.ReadAsStringAsync())["JobName"]);
        var saved = await Until(() => Nodes(x => x.MetaContentType == "news"), x => x.Count == 2);
        Assert.All(saved, x => Assert.True(x.IsPublish && x.IsSearchable && x.Type == "filenet-record" && int.TryParse(x.Code, out _)));

        // The nodes are indexed just after they are stored.
        var rows = await Until(async () =>
        {
            var export = JObject.Parse(await Text("LibraryNodeImportExportService/ExportAsync?force=true", "{\"TextSearch\":\"Tin tức\"}"));
            return Rows(Sheet(await _client.GetByteArrayAsync(new Uri((string)export["DownloadUrl"]).AbsolutePath)), 3, 5, 11);
        }, x => x[1] != "||||||||||");
        // OrderBy on a bool puts false first, so the code of "Tin tức một" comes first.
        var codes = saved.OrderBy(x => x.Name != "Tin tức một").Select(x => x.Code).ToList();
        Assert.Equal(new[]
        {
            $"1|Tin tức một|{codes[0]}|Nguyễn Văn A|NXB Trẻ|120|005.1|Sách|Tóm tắt một|lập trình|Đã số hóa",
            $"2|Tin tức hai|{codes[1]}|Trần B|NXB Giáo dục|80|510||Tóm tắt hai|toán|Chưa số hóa",
            "||||||||||",
        }, rows);

        // A workbook with a title row above the captions: its two records, and no empty one from the row below them.
        await Upload("LibraryNodeImportExportService/ImportAsync?metaContentType=notice", new object[] { "DANH SÁCH BIÊN MỤC" }, new object[] { "STT", "Nhan đề", "Mã" },
            new object[] { 1, "Thông báo một", "", "Lê C", "NXB Trẻ", "10", "001", "Sách", "", "", "Đã số hóa" },
            new object[] { 2, "Thông báo hai", "", "Lê D", "NXB Trẻ", "12", "002", "Sách", "", "", "Chưa số hóa" });
        // Waits for at least two and then asserts exactly these two names, so an extra empty node
        // would fail the test.
        var notices = await Until(() => Nodes(x => x.MetaContentType == "notice"), x => x.Count >= 2);
        Assert.Equal(new[] { "Thông báo hai", "Thông báo một" }, notices.Select(x => x.Name).Order());
        // Once the job has deleted its uploads, it holds none of them open.
        await Until(() => Task.FromResult(Directory.GetFiles(_factory.StoragePath, "node-virtual-*", SearchOption.AllDirectories)), x => x.Length == 0);
        // On Linux, /proc/self/fd lists this process's open descriptors as links to their files;
        // none may still point at a deleted upload.
        Assert.DoesNotContain(Directory.GetFiles("/proc/self/fd").Select(x => new FileInfo(x).LinkTarget), x => x?.Contains("node-virtual-") == true);
    }

    /// <summary>
    /// Builds an unsaved category of the factory's application, using the name as its display name
    /// too.
    /// </summary>
    private BaseCategoryEntity Category(string type, string code, string name, int order, byte status) => new()
    {
        Id = Guid.NewGuid(), ApplicationId = _factory.ApplicationId, Type = type, Code = code, Name = name, DisplayName = name, Order = order, Status = status
    };

    /// <summary>
    /// Saves (and so indexes) a catalogue record of archive type "Sách" with the given MARC fields (none: no list).
    /// </summary>
    private async Task<Guid> SaveRecord(string code, params string[] fields)
    {
        using var scope = _factory.Services.CreateScope();
        var archiveType = scope.ServiceProvider.GetRequiredService<SLibraryDbContext>().BaseCategories.Single(x => x.ApplicationId == _factory.ApplicationId && x.Code == "SYSTEM_ID_01");
        // Only the text between the first and second "=" becomes the value, so a value must not
        // contain "=".
        var content = fields.Select(x => x.Split('=')).Select(x => new MetaField { FieldName = x[0], FieldValues = x[1] }).ToList();
        var node = new NodeEntity
        {
            Code = code, Name = content.FirstOrDefault(x => x.FieldName == "245a")?.FieldValues ?? code, Type = "filenet-record",
            MetadataContentObj = content.Any() ? content : null,
            MetadataObj = new() { new MetaField { FieldName = "ArchiveTypeId", FieldValues = archiveType.Id.ToString(), FieldValueTexts = archiveType.Name } }
        };
        await scope.ServiceProvider.GetRequiredService<INodeService>().SaveAsync(_factory.ApplicationId, new[] { node }, false, new RequestUser());
        return node.Id;
    }

    /// <summary>
    /// Reads with AsNoTracking in a fresh scope, restricted to the factory's application, so each
    /// poll sees the database as it is now.
    /// </summary>
    private async Task<List<NodeEntity>> Nodes(System.Linq.Expressions.Expression<Func<NodeEntity, bool>> filter)
    {
        using var scope = _factory.Services.CreateScope();
        return await scope.ServiceProvider.GetRequiredService<SLibraryDbContext>().Nodes.AsNoTracking().Where(x => x.ApplicationId == _factory.ApplicationId).Where(filter).ToListAsync();
    }

    /// <summary>
    /// What read gives once done holds for it, waiting up to 30 seconds for a background job.
    /// </summary>
    private static async Task<T> Until<T>(Func<Task<T>> read, Func<T, bool> done)
    {
        // 60 tries, 500 ms apart, give the 30 seconds of the summary before TimeoutException.
        for (var wait = 0; wait < 60; wait++)
        {
            var value = await read();
            if (done(value))
            {
                return value;
            }
            await Task.Delay(500);
        }
        throw new TimeoutException("The background job did not finish");
    }

    /// <summary>
    /// Every route is prefixed with the application id.
    /// </summary>
    private string Route(string route) => $"/api/{_factory.ApplicationId}/{route}";

    private async Task<byte[]> Get(string route) => await _client.GetByteArrayAsync(Route(route));

    /// <summary>
    /// Posts JSON, "{}" when none is given, and throws unless the status is a success.
    /// </summary>
    private async Task<string> Text(string route, string json = null) =>
        await (await _client.PostAsync(Route(route), Json(json ?? "{}"))).EnsureSuccessStatusCode().Content.ReadAsStringAsync();

    private async Task<byte[]> Post(string route, string json) =>
        await (await _client.PostAsync(Route(route), Json(json))).EnsureSuccessStatusCode().Content.ReadAsByteArrayAsync();

    private async Task<string> Upload(string route, params object[][] rows) => Encoding.UTF8.GetString(await UploadBytes(route, rows));

    /// <summary>
    /// Writes the rows from A1, one array per sheet row. Null cells and empty arrays leave blanks,
    /// which the gap tests rely on. The workbook is sent as upload.xlsx in the form field "file".
    /// </summary>
    private async Task<byte[]> UploadBytes(string route, params object[][] rows)
    {
        using var workbook = new XLWorkbook();
        var sheet = workbook.AddWorksheet("Sheet1");
        for (var row = 0; row < rows.Length; row++)
        {
            for (var column = 0; column < rows[row].Length; column++)
            {
                if (rows[row][column] != null)
                {
                    // FromObject keeps numbers numeric and text as text.
                    sheet.Cell(row + 1, column + 1).Value = XLCellValue.FromObject(rows[row][column]);
                }
            }
        }
        var stream = new MemoryStream();
        workbook.SaveAs(stream);
        var response = await _client.PostAsync(Route(route), Form(stream.ToArray(), "upload.xlsx"));
        return await response.EnsureSuccessStatusCode().Content.ReadAsByteArrayAsync();
    }

    private static MultipartFormDataContent Form(byte[] file, string name) => new() { { new ByteArrayContent(file), "file", name } };

    private static StringContent Json(string json) => new(json, Encoding.UTF8, "application/json");

    /// <summary>
    /// Opens the first worksheet of an answer; the workbook stays open for the assertions.
    /// </summary>
    private static IXLWorksheet Sheet(byte[] bytes) => new XLWorkbook(new MemoryStream(bytes)).Worksheet(1);

    /// <summary>
    /// Rows from first to last inclusive, each the first columns cells joined with "|". For
    /// example, Rows(s, 2, 4, 5) gives three strings of five cells.
    /// </summary>
    private static string[] Rows(IXLWorksheet sheet, int first, int last, int columns) =>
        Enumerable.Range(first, last - first + 1).Select(row => string.Join("|", Enumerable.Range(1, columns).Select(column => sheet.Cell(row, column).GetString()))).ToArray();
}
