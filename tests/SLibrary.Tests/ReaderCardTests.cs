/*
 * Integration tests for the reader card service routes, run against data seeded once by the
 * constructor: categories, two identity users, a six-digit code sequence, card colour parameters,
 * readers, suppliers and 101 bulk partners. The tests cover template import and validation, list
 * exports to Excel and Word, the info sheet, photos extracted from a zip, PDF cards, and
 * code-range and paging queries. Post and Upload send requests and Bytes requires a 200 answer.
 * Twice sends a request twice concurrently and compares the extracted XML. Content, WordText and
 * Pdf turn an answer's bytes into text to assert on.
 */
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using GALREVAN.BaseContact.Business.ResPartners;
using GALREVAN.BaseService.Entities;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Identity.DB.Entities;
using GALREVAN.SLibrary.DB;
using GALREVAN.SLibrary.ExcelFlow.Business;
using GALREVAN.SLibrary.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using UglyToad.PdfPig;

namespace SLibrary.Tests;

public class ReaderCardTests : IClassFixture<SLibraryFactory>
{
    private readonly SLibraryFactory _factory;
    private readonly HttpClient _client;
    /// <summary>
    /// The base ends with "/", so a method name or a method with its query is appended directly.
    /// </summary>
    private string Route => $"/api/{_factory.ApplicationId}/ReaderCardService/";

    public ReaderCardTests(SLibraryFactory factory)
    {
        _factory = factory;
        _client = factory.CreateClient();
        // Each test instance sends its own random user id in this header.
        _client.DefaultRequestHeaders.Add("X-User-Id", Guid.NewGuid().ToString());
        using var scope = factory.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<SLibraryDbContext>();
        // The seeding runs once per database: it is skipped as soon as any system parameter
        // exists.
        if (db.SysParams.Any())
        {
            return;
        }
        var app = factory.ApplicationId;
        foreach (var (type, code, name) in new[] { ("reader-card-type", "SV", "Sinh viên"), ("user-group", "HS", "Học sinh"), ("department-group", "K1", "Khoa Một") })
        {
            db.BaseCategories.Add(new BaseCategoryEntity { Id = Guid.NewGuid(), ApplicationId = app, Type = type, Code = code, Name = name, DisplayName = name });
        }
        db.IdmUsers.Add(new IdmUser { Id = Guid.NewGuid(), ApplicationId = app, UserName = "an.nguyen", Name = "Nguyễn Văn An", GroupName = "Lớp 10A" });
        db.IdmUsers.Add(new IdmUser { Id = Guid.NewGuid(), ApplicationId = app, UserName = "binh.tran", Name = "Trần Thị Bình", GroupName = "Lớp 11B" });
        // Padding 6 makes the imported reader cards' codes come out as 000001, 000002 and so on,
        // as the sequence test expects.
        db.Sequences.Add(new SequenceEntity { Id = Guid.NewGuid(), ApplicationId = app, Code = "user-card", Padding = 6 });
        // Each key is stored with the "galrevan-" prefix. "blue" has a header and a title colour
        // but "grey" only a header colour; the card test expects the blue template to print and
        // the grey one not to.
        foreach (var (key, value) in new[] { ("nameLibrary", "THƯ VIỆN TỈNH"), ("colorHeaderCard", "#1A2B3C"), ("headerTextColorCard", "#FFFFFF"), ("nameCard", "THẺ BẠN ĐỌC"),
                     ("titleTextColorCard", "#C00000"), ("colorBodyCard", "#F0F0E0"), ("bodyTextColorCard", "#000000"), ("bodyTextBackgoundColorBarcodeCard", "#FFFFFF"),
                     ("colorHeaderCardblue", "#0000AA"), ("titleTextColorCardblue", "#0000FF"), ("colorHeaderCardgrey", "#888888") })
        {
            db.SysParams.Add(new SysParam { Id = Guid.NewGuid(), ApplicationId = app, Key = "galrevan-" + key, Value = value });
        }
        // Reader 000101 alone has a street and a fee, and 000102 has a plain birthday without a
        // time. 000103 is a user-card, and the info sheet and card routes expect it to fail. Only
        // the first supplier has a CheckInStatus, and only the second has just Street2.
        db.ResPartners.AddRange(
            Partner("reader-card", "000101", "Lê Văn Cường", "2001-03-05T00:00:00.000Z", "32", street: "12 Lê Lợi", fee: "[{\"Comment\":\"50000\"}]"),
            Partner("reader-card", "000102", "Phạm Thị Dung", "1999-11-20", "27"),
            Partner("user-card", "000103", "Võ Minh Khoa", "2002-07-09T00:00:00.000Z", "32"),
            new ResPartnerEntity { Id = Guid.NewGuid(), ApplicationId = app, Type = "supplier", Code = "NCC01", Name = "Nhà sách Fahasa", PhoneNumber = "0281234567", Email = "fahasa@example.com", Street = "60 Lê Lợi", CreatedOnDate = new DateTime(2026, 1, 15), CheckInStatus = CheckInStatusEnum.Valid },
            new ResPartnerEntity { Id = Guid.NewGuid(), ApplicationId = app, Type = "supplier", Code = "NCC02", Name = "NXB Trẻ", Street2 = "161B Lý Chính Thắng", CreatedOnDate = new DateTime(2026, 2, 20) });
        // Partners B000 to B100 make 101 codes, one over the limit checked at the end of the card
        // test.
        db.ResPartners.AddRange(Enumerable.Range(0, 101).Select(i => Partner("bulk", $"B{i:000}", "Bulk", "2000-01-01", "32")));
        db.SaveChanges();
    }

    /// <summary>
    /// CardStatus "32" and "27" are exported as "Kích hoạt" and "Hủy thẻ", as the list test shows
    /// for 000101 and 000102. The fee lives in the Comment of the JSON in
    /// WarehousePermissionDetails.
    /// </summary>
    private ResPartnerEntity Partner(string type, string code, string name, string birthday, string status, string street = null, string fee = null) => new()
    {
        Id = Guid.NewGuid(), ApplicationId = _factory.ApplicationId, Type = type, Code = code, Name = name, PhoneNumber = "0901234567", Street = street,
        Date = new DateTime(2026, 12, 31), CreatedOnDate = new DateTime(2026, 1, 10),
        MetadataContentObjs = new List<MetaField>
        {
            new() { FieldName = "Birthday", FieldValues = birthday }, new() { FieldName = "CardStatus", FieldValues = status },
            new() { FieldName = "CreatedOnDate", FieldValues = "2026-01-10" }, new() { FieldName = "GroupType", FieldValueTexts = "Học sinh" },
            new() { FieldName = "ReaderCardTypeId", FieldValueTexts = "Sinh viên" }, new() { FieldName = "WarehousePermissionDetails", FieldValues = fee }
        }
    };

    private async Task<HttpResponseMessage> Post(string method, string json) =>
        await _client.PostAsync(Route + method, new StringContent(json, Encoding.UTF8, "application/json"));

    /// <summary>
    /// Fails the test on any status other than 200 before the body is read.
    /// </summary>
    private async Task<byte[]> Bytes(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadAsByteArrayAsync();
    }

    /// <summary>
    /// The file goes in the form field "formFile" unless another is named, with an optional "Type"
    /// field beside it.
    /// </summary>
    private async Task<HttpResponseMessage> Upload(string method, byte[] file, string name, string field = "formFile", string type = null)
    {
        var form = new MultipartFormDataContent { { new ByteArrayContent(file), field, name } };
        if (type != null)
        {
            form.Add(new StringContent(type), "Type");
        }
        return await _client.PostAsync(Route + method, form);
    }

    /// <summary>Posts twice at once; both answers succeed and read alike.</summary>
    private async Task<byte[]> Twice(string method, string json)
    {
        // Both requests are started before either is awaited, so they run concurrently.
        var both = await Task.WhenAll(Post(method, json), Post(method, json));
        var first = await Bytes(both[0]);
        Assert.Equal(Content(first), Content(await Bytes(both[1])));
        return first;
    }

    /// <summary>
    /// Compares only sheet, shared-string and Word body XML, so other zip entries of the two
    /// answers may differ.
    /// </summary>
    private static string Content(byte[] bytes) => string.Concat(new ZipArchive(new MemoryStream(bytes)).Entries
        .Where(x => x.FullName.StartsWith("xl/worksheets/") || x.FullName is "xl/sharedStrings.xml" or "word/document.xml")
        .Select(x => new StreamReader(x.Open()).ReadToEnd()));

    /// <summary>
    /// Starts from a template or an empty workbook and writes the cells in order. A later pair for
    /// the same cell overwrites an earlier one, which the Append calls in the tests rely on.
    /// </summary>
    private static byte[] Workbook(byte[] template, params (string Cell, string Value)[] cells)
    {
        using var workbook = template == null ? new XLWorkbook() : new XLWorkbook(new MemoryStream(template));
        var sheet = workbook.Worksheets.FirstOrDefault() ?? workbook.AddWorksheet("Sheet1");
        foreach (var (cell, value) in cells)
        {
            sheet.Cell(cell).Value = value;
        }
        var stream = new MemoryStream();
        workbook.SaveAs(stream);
        return stream.ToArray();
    }

    private static List<ResPartnerEntity> JsonConvertList(byte[] json) =>
        Newtonsoft.Json.JsonConvert.DeserializeObject<List<ResPartnerEntity>>(Encoding.UTF8.GetString(json));

    private static IXLWorksheet Sheet(byte[] bytes) => new XLWorkbook(new MemoryStream(bytes)).Worksheet(1);

    /// <summary>
    /// Each XML tag becomes "|", so a regex with ".*" can match text split across runs.
    /// </summary>
    private static string WordText(byte[] bytes)
    {
        using var zip = new ZipArchive(new MemoryStream(bytes));
        return Regex.Replace(new StreamReader(zip.GetEntry("word/document.xml")!.Open()).ReadToEnd(), "<[^>]+>", "|");
    }

    private static string Pdf(byte[] bytes)
    {
        // Latin1 maps each byte to one character, so raw PDF keys such as /Count and /MediaBox can
        // be searched.
        var text = Encoding.Latin1.GetString(bytes);
        Assert.StartsWith("%PDF", text);
        return text;
    }

    [Fact]
    public async Task ImportRespartnerQueuesTheRowsOfTheTemplateAndValidationMarksABadCell()
    {
        var template = await Bytes(await _client.GetAsync(Route + "GetFileTemplate"));
        // Captions are on row 3 of the template, so the rows below start at row 4.
        Assert.Equal("Trạng thái", Sheet(template).Cell("F3").GetString());
        (string, string)[] rows = { ("B4", "RC0001"), ("C4", "an.nguyen"), ("D4", "SV"), ("E4", "31-12-2026"), ("F4", "Kích hoạt"),
            ("B5", "RC0002"), ("C5", "binh.tran"), ("D5", "SV"), ("E5", "30/06/2027"), ("F5", "Hết hạn") };

        // F5 is replaced by an unknown status, and only that cell comes back with a comment.
        var marked = Sheet(await Bytes(await Upload("GetValidatedFile", Workbook(template, rows.Append(("F5", "Đang chờ")).ToArray()), "rc-validate.xlsx")));
        Assert.Equal(new[] { "F5" }, marked.CellsUsed(XLCellsUsedOptions.Comments).Where(x => x.HasComment).Select(x => x.Address.ToString()));
        // An unknown card type in D4 refuses the whole file.
        Assert.Equal("-1", await (await Upload("ImportRespartnerFromExcelAsync", Workbook(template, rows.Append(("D4", "XX")).ToArray()), "rc-import.xlsx")).Content.ReadAsStringAsync());

        Assert.Equal("2", await (await Upload("ImportRespartnerFromExcelAsync", Workbook(template, rows), "rc-import.xlsx")).Content.ReadAsStringAsync());
        List<ResPartnerEntity> saved = null;
        // Polls up to 100 times, 200 ms apart, until both RC rows are saved.
        for (var i = 0; i < 100 && saved?.Count != 2; i++)
        {
            await Task.Delay(200);
            using var scope = _factory.Services.CreateScope();
            saved = await scope.ServiceProvider.GetRequiredService<SLibraryDbContext>().ResPartners.Where(x => x.Code.StartsWith("RC")).OrderBy(x => x.Code).ToListAsync();
        }
        Assert.Equal(new[] { "Nguyễn Văn An", "Trần Thị Bình" }, saved.Select(x => x.Name));
        // The slashed date in E5 is read day first into Date.
        Assert.Equal(new DateTime(2027, 6, 30), saved[1].Date);
        // "Hết hạn" is stored as CardStatus "23".
        Assert.Equal("23", saved[1].MetadataContentObjs.Single(x => x.FieldName == "CardStatus").FieldValues);
        // The same codes again are refused.
        Assert.Equal("-1", await (await Upload("ImportRespartnerFromExcelAsync", Workbook(template, rows), "rc-import.xlsx")).Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ImportReaderCardSavesCodesFromTheSequence()
    {
        (string, string)[] rows = { ("A1", "BẠN ĐỌC"), ("A2", "Khoa"), ("B3", "Số thẻ"),
            ("B4", "X1"), ("C4", "Đỗ Văn Hải\n0911000111"), ("D4", "05-03-2001"), ("E4", "Học sinh"), ("G4", "31-12-2026"), ("I4", "Kích hoạt"),
            ("B5", "X2"), ("C5", "Ngô Thị Lan"), ("D5", "20-11-1999"), ("E5", "Học sinh"), ("G5", "2027-06-30"), ("I5", "Hủy thẻ") };
        // The only change is a slashed birthday in D5, and the file is refused while the dashed
        // form is accepted below.
        Assert.Equal("-1", await (await Upload("ImportReaderCardFromExcelAsync", Workbook(null, rows.Append(("D5", "20/11/1999")).ToArray()), "rc-cards.xlsx", "File", "K1")).Content.ReadAsStringAsync());

        // The "Type" field K1 names the department group stored on every imported card.
        Assert.Equal("2", await (await Upload("ImportReaderCardFromExcelAsync", Workbook(null, rows), "rc-cards.xlsx", "File", "K1")).Content.ReadAsStringAsync());
        var cards = JsonConvertList(await Bytes(await Post("GetPartnerEntities", "{\"Type\":\"reader-card\",\"Codes\":[\"000001\",\"000002\",\"000003\"]}")));
        // The rejected upload drew 000001 for its first row before failing on the second.
        Assert.Equal(new[] { "000002 Đỗ Văn Hải 0911000111", "000003 Ngô Thị Lan " }, cards.Select(x => $"{x.Code} {x.Name} {x.PhoneNumber}"));
        // K1 is resolved to the seeded department group's name.
        Assert.Equal("Khoa Một", cards[0].MetadataContentObjs.Single(x => x.FieldName == "DepartmentGroup").FieldValueTexts);

        using var card = PdfDocument.Open(await Bytes(await _client.GetAsync(Route + "GetReaderCards?code=000002")));
        // The dashed birthday is printed with slashes, day first.
        Assert.Matches("Số thẻ: ?000002.*Ngày sinh: ?05/03/2001", card.GetPage(1).Text);
        var info = Sheet(await Bytes(await _client.GetAsync(Route + "GetInfoUserCard?code=000002")));
        // TrimEnd drops trailing non-breaking spaces the sheet pads its cells with.
        Assert.Equal(new[] { "SỐ: 000002", "Năm sinh: 05/03/2001" }, new[] { "C1", "C5" }.Select(x => info.Cell(x).GetString().TrimEnd('\u00A0')));
    }

    [Fact]
    public async Task ReaderAndSupplierListsHoldTheirRowsInExcelAndWord()
    {
        const string readers = "{\"Codes\":[\"000101\",\"000102\"]}";
        var list = Sheet(await Twice("GetFileExcel", readers));
        // Data start at row 4 with a serial number in A, and the expiry comes from Date, day first
        // with slashes.
        Assert.Equal(new[] { "1", "000101", "Lê Văn Cường", "Học sinh", "Sinh viên", "31/12/2026", "Kích hoạt" }, list.Range("A4:G4").Cells().Select(x => x.GetString()));
        Assert.Equal("Hủy thẻ", list.Cell("G5").GetString());
        // The last data row keeps a thin bottom border.
        Assert.Equal(XLBorderStyleValues.Thin, list.Cell("G5").Style.Border.BottomBorder);

        var renewal = Sheet(await Twice("GetFilterRenewalExcel", readers));
        // Name, phone and street are joined with line breaks. 000102 has no street, so its row
        // reads differently.
        Assert.Equal("Lê Văn Cường\n0901234567\n12 Lê Lợi", renewal.Cell("C4").GetString());
        // 000102 has no fee, so the fee cell shows "N/A" with the same suffix as 50000đ.
        Assert.Equal(new[] { "20-11-1999", "Học sinh", "10-01-2026", "31/12/2026", "N/Ađ", "Hủy thẻ" }, renewal.Range("D5:I5").Cells().Select(x => x.GetString()));
        Assert.Equal("50000đ", renewal.Cell("H4").GetString());
        Assert.Equal("Tổng số thẻ bạn đọc : 2", renewal.Cell("A7").GetString());

        // Suppliers start at row 3; only the one with CheckInStatus Valid reads as active.
        var suppliers = Sheet(await Twice("GetSupplierExcelAsync", "{\"Type\":\"supplier\"}"));
        Assert.Equal(new[] { "NCC01", "Nhà sách Fahasa", "0281234567", "fahasa@example.com", "60 Lê Lợi", "15/01/2026", "Đang hoạt động" }, suppliers.Range("A3:G3").Cells().Select(x => x.GetString()));
        // NCC02 has no Street, so its address column shows Street2.
        Assert.Equal(new[] { "161B Lý Chính Thắng", "20/02/2026", "Không hoạt động" }, suppliers.Range("E4:G4").Cells().Select(x => x.GetString()));
        // A type with no partners leaves the first data row empty while the answer is still 200.
        Assert.Equal("", Sheet(await Bytes(await Post("GetSupplierExcelAsync", "{\"Type\":\"none\"}"))).Cell("A3").GetString());

        var renewalWord = WordText(await Twice("GetFilterRenewalWord", readers));
        Assert.Matches("THẺ BẠN ĐỌC.*Lệ phí.*000101.*Lê Văn Cường.*50000đ.*000102.*Phạm Thị Dung.*20-11-1999.*Tổng số thẻ bạn đọc : 2", renewalWord);
        var supplierWord = WordText(await Twice("GetSupplierWordAsync", "{\"Type\":\"supplier\"}"));
        Assert.Matches("Danh sách nhà cung cấp.*Trạng thái.*NCC01.*Nhà sách Fahasa.*Đang hoạt động.*NCC02.*161B Lý Chính Thắng.*Không hoạt động", supplierWord);
    }

    [Fact]
    public async Task InfoSheetFillsOneReaderAndFailsForAnUnknownCode()
    {
        // Two concurrent requests for the same reader must produce the same sheet.
        var infos = await Task.WhenAll(_client.GetAsync(Route + "GetInfoUserCard?code=000101"), _client.GetAsync(Route + "GetInfoUserCard?code=000101"));
        Assert.Equal(Content(await Bytes(infos[1])), Content(await Bytes(infos[0])));
        var info = Sheet(await Bytes(infos[0]));
        Assert.Equal(new[] { "SỐ: 000101", "Họ và tên: Lê Văn Cường", "Năm sinh: 05/03/2001", "Chỗ ở hiện tại: 12 Lê Lợi", "Là độc giả thư viện từ ngày: 10/01/2026", "Số điện thoại: 0901234567", "(Ký tên)" },
            new[] { "C1", "C3", "C5", "C9", "C10", "C11", "C13" }.Select(x => info.Cell(x).GetString().TrimEnd('\u00A0')));
        // 000103 is a user-card rather than a reader-card, and the test expects no sheet for it.
        Assert.NotEqual(HttpStatusCode.OK, (await _client.GetAsync(Route + "GetInfoUserCard?code=000103")).StatusCode);
    }

    [Fact]
    public async Task PhotosFromAZipReachTheirReadersAndThePhotoPdf()
    {
        // The zip mixes a photo for an existing reader, one for a code with no reader, and a file
        // that is not a photo.
        var zipPath = Path.Combine(Path.GetTempPath(), $"rc-photos-{Guid.NewGuid():N}.zip");
        var photo = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "ExportFile", "defaultavatar.jpg"));
        using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
        {
            foreach (var name in new[] { "000101.jpg", "000999.jpg", "notes.txt" })
            {
                using var entry = zip.CreateEntry(name).Open();
                entry.Write(photo);
            }
        }
        await Bytes(await _client.PostAsync(Route + $"ExtractImagesAndUpdateRespartner?zipFilePath={Uri.EscapeDataString(zipPath)}", null));

        // The route deletes the zip once read, and keeps only the photo whose name matches a
        // reader.
        Assert.False(File.Exists(zipPath));
        var folder = Path.Combine(_factory.StoragePath, _factory.ApplicationId.ToString(), "reader-card");
        Assert.Equal(new[] { "000101.jpg" }, Directory.GetFiles(folder).Select(Path.GetFileName));
        var partners = JsonConvertList(await Bytes(await Post("GetPartnerEntities", "{\"Codes\":[\"000101\",\"000102\"]}")));
        Assert.EndsWith($"/{_factory.ApplicationId}/reader-card/000101.jpg", partners[0].ImageUrl);
        Assert.Null(partners[1].ImageUrl);

        // The photo PDF for two readers, only one of whom has a photo, has one page.
        var pdf = Pdf(await Bytes(await Post("GetFilePdf", "{\"Codes\":[\"000101\",\"000102\"]}")));
        Assert.Contains("/Count 1", pdf);
    }

    [Fact]
    public async Task CardsArePrintedWithTheirTemplateColoursAndTheRulesOfTheSelection()
    {
        var card = Pdf(await Bytes(await _client.GetAsync(Route + "GetReaderCards?code=000101&template=blue")));
        // The blue card page is 153 by 244 points; the Replace makes the check work whichever
        // spacing the writer uses before "[".
        Assert.Contains("/MediaBox[0 0 153 244]", card.Replace(" [", "["));
        Assert.NotEqual(HttpStatusCode.OK, (await _client.GetAsync(Route + "GetReaderCards?code=000101&template=grey")).StatusCode);
        Assert.NotEqual(HttpStatusCode.OK, (await _client.GetAsync(Route + "GetReaderCards?code=000103")).StatusCode);

        var sheet = Pdf(await Bytes(await Post("GetManyReaderCards?option=not-barcode", "{\"startCode\":101,\"endCode\":103}")));
        // Codes 101 to 103 with option not-barcode fit on one page of 595 by 842 points, the A4
        // size.
        Assert.Contains("/Count 1", sheet);
        Assert.Contains("/MediaBox[0 0 595 842]", sheet.Replace(" [", "["));

        // A reader whose stored photo is missing and who has no birthday, as the partner import
        // leaves him, still gets a card, alone or on the sheet; the sheet's stream stays readable.
        using (var scope = _factory.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<SLibraryDbContext>();
            // An empty birthday, plus an ImageUrl that points at a file never written to storage.
            var lost = Partner("reader-card", "000104", "Đặng Văn Hùng", "", "32");
            lost.ImageUrl = $"{_factory.ApplicationId}/reader-card/000104.jpg";
            db.ResPartners.Add(lost);
            db.SaveChanges();
            Assert.Matches("Số thẻ: ?000104", PdfDocument.Open(await Bytes(await _client.GetAsync(Route + "GetReaderCards?code=000104"))).GetPage(1).Text);
            // The service is called directly to check that the stream it returns is still open.
            var cards = await scope.ServiceProvider.GetRequiredService<IReaderCardService>().GetManyReaderCards(_factory.ApplicationId, new ReaderCardQueryModel { codes = ["000101", "000104"] }, null, null);
            Assert.True(cards.CanRead);
            Assert.Contains("000104", PdfDocument.Open(cards.ToArray()).GetPage(1).Text);
        }
        // 101 codes exceed the limit of 100 named in the 400 answer.
        var tooMany = await Post("GetManyReaderCards", "{\"codes\":[" + string.Join(",", Enumerable.Range(0, 101).Select(i => $"\"B{i:000}\"")) + "]}");
        Assert.Equal(HttpStatusCode.BadRequest, tooMany.StatusCode);
        Assert.Contains("vượt quá giới hạn 100", await tooMany.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task CodeRangesBecomeSixDigitCodesWithinAThousand()
    {
        // The range 100 to 103 yields only 000101 and 000102 among reader cards. 000103 is a
        // user-card, and the seed holds no 000100.
        var page = Newtonsoft.Json.Linq.JObject.Parse(Encoding.UTF8.GetString(await Bytes(await Post("GetManyReaderCardsByCodes?startCode=100&endCode=103", "{\"Type\":\"reader-card\"}"))));
        Assert.Equal(new[] { "000101", "000102" }, page["Content"]!.Select(x => (string)x["Code"]));
        // 0 to 1001 spans more than a thousand codes and is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await Post("GetManyReaderCardsByCodes?startCode=0&endCode=1001", "{}")).StatusCode);
        // Even with PageSize 1, both suppliers come back, so every page is gathered.
        Assert.Equal(2, JsonConvertList(await Bytes(await Post("GetPartnerEntities", "{\"Type\":\"supplier\",\"PageSize\":1}"))).Count);
        // Asked from the second page on, every page is still read once.
        Assert.Equal(new[] { "NCC01", "NCC02" }, JsonConvertList(await Bytes(await Post("GetPartnerEntities", "{\"Type\":\"supplier\",\"PageSize\":1,\"CurrentPage\":2}"))).Select(x => x.Code).Order());
    }
}
