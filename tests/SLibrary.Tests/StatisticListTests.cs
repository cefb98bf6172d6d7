/*
 * Seeds a shared test database with categories, readers, reader cards, records, copies, loans and
 * payments, then calls each statistics or report route over HTTP. Each response's rows are
 * flattened to a string and compared with an expected string. Seeding happens in the constructor,
 * and only while no Nodes exist, so every test case reads the same data. Rows sends a GET when the
 * body is null and a JSON POST otherwise, and accepts either a bare array or a page object with
 * Content. The expected strings therefore depend on the seed's counts and dates and on the order
 * in which each route returns its rows.
 */
using System.Net.Http.Json;
using GALREVAN.BaseContact.Business.ResPartners;
using GALREVAN.BaseService.Entities;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Identity.DB.Entities;
using GALREVAN.OrderService.Entities;
using GALREVAN.OrderService.Entities.Enums;
using GALREVAN.SLibrary.DB;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SLibrary.Tests;

/// <summary>
/// The statistics lists on the stored procedures (and on line items), through their routes, over
/// one library: three readers (one never borrowing), loans in January and February 2024 (one
/// overdue, one returned, one cancelled), deposits and fines, records and their copies.
/// </summary>
public class StatisticListTests : IClassFixture<SLibraryFactory>
{
    /// <summary>
    /// Ids of the seeded categories, departments and groups, kept as strings so the theory's JSON
    /// filter bodies can embed the same values the seed stores.
    /// </summary>
    private const string Book = "a0000000-0000-4000-8000-000000000001", Paper = "a0000000-0000-4000-8000-000000000002";
    private const string Dept1 = "d0000000-0000-4000-8000-000000000001", Dept2 = "d0000000-0000-4000-8000-000000000002";
    private const string Student = "c0000000-0000-4000-8000-000000000001", Staff = "c0000000-0000-4000-8000-000000000002";
    private const string Group1 = "90000000-0000-4000-8000-000000000001", Group2 = "90000000-0000-4000-8000-000000000002";
    private const string Reader2 = "80000000-0000-4000-8000-000000000002";
    /// <summary>
    /// Supplies the HTTP client, the service provider and the ApplicationId that scopes both the
    /// seeded rows and the route URLs.
    /// </summary>
    private readonly SLibraryFactory _factory;

    public StatisticListTests(SLibraryFactory factory)
    {
        _factory = factory;
        // The DbContext is resolved from a fresh scope and disposed with it, so the context is not
        // held beyond the constructor.
        using var scope = factory.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<SLibraryDbContext>();
        // xUnit builds a new instance of this class for every test case while the fixture's
        // database lives on, so the 32 cases below run this constructor 32 times but seed only on
        // the first, when Nodes is still empty.
        if (!db.Nodes.Any())
        {
            Seed(db, factory.ApplicationId);
        }
    }

    /// <summary>
    /// Builds one metadata field; the optional text is used only for the order's SoThe field, where
    /// the card code is stored as both value and text.
    /// </summary>
    private static MetaField Meta(string name, string value, string text = null) => new() { FieldName = name, FieldValues = value, FieldValueTexts = text };

    private static void Seed(SLibraryDbContext db, Guid app)
    {
        // Two archive-type categories referenced by records through ArchiveTypeId and two
        // card-type categories referenced by cards through ReaderCardTypeId; their Names are what
        // the type columns of the expected rows show.
        db.BaseCategories.AddRange(
            new BaseCategoryEntity { Id = Guid.Parse(Book), ApplicationId = app, Type = "filenet-archive-type", Code = "SACH", Name = "Sách" },
            new BaseCategoryEntity { Id = Guid.Parse(Paper), ApplicationId = app, Type = "filenet-archive-type", Code = "BAO", Name = "Báo" },
            new BaseCategoryEntity { Id = Guid.Parse(Student), ApplicationId = app, Type = "reader-card-type", Code = "SV", Name = "Thẻ sinh viên" },
            new BaseCategoryEntity { Id = Guid.Parse(Staff), ApplicationId = app, Type = "reader-card-type", Code = "CB", Name = "Thẻ cán bộ" });
        // Each tuple holds user id, name, group id and group name; index i pairs a user with
        // cards[i], so user i owns card C00(i+1).
        var users = new[] { ("80000000-0000-4000-8000-000000000001", "Nguyễn An", Group1, "Sinh viên"), (Reader2, "Trần Bình", Group2, "Giảng viên"), ("80000000-0000-4000-8000-000000000003", "Lê Chi", Group1, "Sinh viên") };
        // Each tuple holds card code, department, card type, gender and issue date. Two cards
        // share 2024-01-10 at different hours and one is dated 2024-02-05, which is why the
        // card-issue case expects "2024-01-10T00:00:00|2;2024-02-05T00:00:00|1".
        var cards = new[] { ("C001", Dept1, Student, "1", new DateTime(2024, 1, 10, 9, 0, 0)), ("C002", Dept2, Staff, "0", new DateTime(2024, 1, 10, 15, 0, 0)), ("C003", Dept1, Student, "2", new DateTime(2024, 2, 5)) };
        for (var i = 0; i < 3; i++)
        {
            db.IdmUsers.Add(new IdmUser { Id = Guid.Parse(users[i].Item1), ApplicationId = app, UserName = "u" + i, Name = users[i].Item2, GroupId = Guid.Parse(users[i].Item3), GroupName = users[i].Item4 });
            // Each card is a reader-card partner linked to its user by UserId; Birthday becomes
            // "2001-05-0" + (i + 1), i.e. 2001-05-01 to 2001-05-03.
            db.ResPartners.Add(new ResPartnerEntity
            {
                Id = Guid.NewGuid(), ApplicationId = app, Type = "reader-card", Code = cards[i].Item1, Name = users[i].Item2, UserId = Guid.Parse(users[i].Item1), CreatedOnDate = cards[i].Item5,
                MetadataContentObjs = [Meta("DepartmentGroup", cards[i].Item2), Meta("ReaderCardTypeId", cards[i].Item3), Meta("Gender", cards[i].Item4), Meta("Birthday", "2001-05-0" + (i + 1))]
            });
        }
        // Each tuple holds code, title, archive type and author; R3 never appears on a loan,
        // making it the only row of the case for GetListThongKeTaiLieuKhongLuuThong.
        var records = new[] { ("R1", "Lập trình C#", Book, "Tác giả A"), ("R2", "Báo Nhân Dân", Paper, "Tòa soạn"), ("R3", "Toán cao cấp", Book, "Tác giả B") };
        // Ids are made before the records are added so the copies below can point their ParentId
        // at a record by index.
        var recordIds = records.Select(_ => Guid.NewGuid()).ToArray();
        for (var i = 0; i < 3; i++)
        {
            // A record keeps its archive type in MetadataObj and its catalogue fields in
            // MetadataContentObj; every record carries 020c = 120000.
            db.Nodes.Add(new NodeEntity
            {
                Id = recordIds[i], ApplicationId = app, Type = "filenet-record", Code = records[i].Item1, Name = records[i].Item2, CreatedOnDate = new DateTime(2024, 1, 1),
                MetadataObj = [Meta("ArchiveTypeId", records[i].Item3)],
                MetadataContentObj = [Meta("100a", records[i].Item4), Meta("260a", "Hà Nội"), Meta("260b", "NXB Giáo dục"), Meta("260c", "2020"), Meta("020c", "120000")]
            });
        }
        // Each tuple holds copy code, parent record index and creation date: DK001 and DK002 sit
        // under R1, DK003 under R2 and DK004 under R3.
        var copies = new[] { ("DK001", 0, new DateTime(2024, 1, 5)), ("DK002", 0, new DateTime(2024, 2, 5)), ("DK003", 1, new DateTime(2024, 2, 6)), ("DK004", 2, new DateTime(2024, 3, 1)) };
        foreach (var (code, record, created) in copies)
        {
            // Only DK001 gets its own 020c of 100000, and the GetListSoTheoDoiCaBiet case expects
            // 100000 for it and the record's 120000 for the other copies.
            db.Nodes.Add(new NodeEntity { Id = Guid.NewGuid(), ApplicationId = app, Type = "variant", Code = code, ParentId = recordIds[record], CreatedOnDate = created, MetadataContentObj = code == "DK001" ? [Meta("020c", "100000")] : null });
        }
        // Loans: card, borrow date, due date, order status, then each copy with its status.
        var loans = new[]
        {
            ("C001", "2024-01-15T08:00:00.000Z", new DateTime(2024, 1, 30), OrderStatusEnum.NotReturned, new[] { ("DK001", OrderStatusEnum.Returned), ("DK003", OrderStatusEnum.NotReturned) }),
            ("C001", "2024-02-10T09:00:00.000Z", new DateTime(2024, 2, 24), OrderStatusEnum.OverDueReturn, new[] { ("DK002", OrderStatusEnum.OverDueReturn) }),
            ("C002", "2024-02-10T10:00:00.000Z", new DateTime(2099, 1, 1), OrderStatusEnum.NotReturned, new[] { ("DK001", OrderStatusEnum.NotReturned) }),
            ("C002", "2024-02-11T10:00:00.000Z", new DateTime(2099, 1, 1), OrderStatusEnum.Cancelled, new[] { ("DK003", OrderStatusEnum.Cancelled) }),
        };
        // Collects each loan's form id in loan order, so forms[0] is C001's January loan and
        // forms[2] is C002's 2024-02-10 loan, as the payments below expect; forms.Count before
        // each Add also numbers the orders PM0 to PM3.
        var forms = new List<Guid>();
        foreach (var (card, borrowed, due, status, items) in loans)
        {
            // CreatedOnDate is parsed from the first ten characters of the borrow timestamp, e.g.
            // "2024-01-15T08:00:00.000Z"[..10] is "2024-01-15", so the order and its items carry
            // the day with no time. Only C001 and C002 appear as loan cards, so the customer name
            // is picked from those two.
            var order = new OrderGroupEntity
            {
                Id = Guid.NewGuid(), ApplicationId = app, Type = "borrow", OrderNumber = "PM" + forms.Count, CustomerName = card == "C001" ? "Nguyễn An" : "Trần Bình",
                CustomTermEndDate = due, StatusEnumObj = status, CreatedOnDate = DateTime.Parse(borrowed[..10]), MetadataContentObjs = [Meta("SoThe", card, card), Meta("NgayMuon", borrowed)]
            };
            // The form is cast to OrderFormEntity so its LineItems list can be extended.
            var form = (OrderFormEntity)order.GetOrCreateFirstForm("borrow");
            // Each copy on the loan becomes one line item whose ItemId is the copy code; DK003 is
            // named as the paper and every other copy as the C# book. The 082a and 082b fields are
            // what the Classify column renders as "005 / L123".
            form.LineItems.AddRange(items.Select(x => new BaseOrderLineItemEntity
            {
                Id = Guid.NewGuid(), ApplicationId = app, ItemId = x.Item1, ItemName = x.Item1 == "DK003" ? "Báo Nhân Dân" : "Lập trình C#", CustomerName = order.CustomerName, Quantity = 1, OrderStatusObj = x.Item2, CreatedOnDate = order.CreatedOnDate,
                MetadataContentObjs = [Meta("Type", "borrow"), Meta("NgayMuon", borrowed), Meta("082a", "005"), Meta("082b", "L123")]
            }));
            forms.Add(form.Id);
            db.OrderGroups.Add(order);
        }
        // The first form gets a deposit of 50000 and a fine of 10000; the payment on forms[2] has
        // no Type metadata, and the GetListThongKeTienCocPhat case expects it as TienCoc 0 and
        // TienPhat 20000 for Trần Bình.
        db.OrderPayments.AddRange(
            new BaseOrderFormPaymentEntity { Id = Guid.NewGuid(), ApplicationId = app, OrderFormId = forms[0], CustomerName = "Nguyễn An", Amount = 50000, MetadataContentObjs = [Meta("Type", "deposit"), Meta("SoThe", "C001"), Meta("NgayMuon", "2024-01-15T08:00:00.000Z")] },
            new BaseOrderFormPaymentEntity { Id = Guid.NewGuid(), ApplicationId = app, OrderFormId = forms[0], CustomerName = "Nguyễn An", Amount = 10000, MetadataContentObjs = [Meta("Type", "fine"), Meta("SoThe", "C001"), Meta("NgayMuon", "2024-01-15T08:00:00.000Z")] },
            new BaseOrderFormPaymentEntity { Id = Guid.NewGuid(), ApplicationId = app, OrderFormId = forms[2], CustomerName = "Trần Bình", Amount = 20000, CreatedOnDate = new DateTime(2024, 2, 10) });
        // Everything is saved in one call, after the order graphs and payments are complete.
        db.SaveChanges();
    }

    /// <summary>
    /// Calls the route and renders the rows (a list, or a page's Content) as "a|b;c|d" from the
    /// named columns; a list cell gives its entries' first values joined by ",".
    /// </summary>
    private async Task<string> Rows(string route, string body, string columns)
    {
        // A new client per call, so cases share no request state.
        var client = _factory.CreateClient();
        var url = $"/api/{_factory.ApplicationId}/{route}";
        // A null body means the route is read with GET; otherwise the body is posted as UTF-8
        // JSON.
        var response = body == null ? await client.GetAsync(url) : await client.PostAsync(url, new StringContent(body, System.Text.Encoding.UTF8, "application/json"));
        var text = await response.Content.ReadAsStringAsync();
        // The response body becomes the failure message, so a failing route shows its error rather
        // than a later JSON parse error.
        Assert.True(response.IsSuccessStatusCode, text);
        // DateParseHandling.None keeps date strings exactly as the server wrote them, so they
        // compare as text, e.g. "2024-01-15T00:00:00", instead of being parsed and reformatted.
        var token = JsonConvert.DeserializeObject<JToken>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        // Paged routes return an object whose Content holds the rows; the other routes return the
        // array itself.
        var rows = token is JObject page ? page["Content"] : token;
        // Columns are joined with "|" and rows with ";". For an array cell, x.First.First takes
        // the value of the first property of each entry, so a LineItems array whose entries start
        // with ItemId renders as "DK001,DK003,DK002".
        return string.Join(";", rows.Select(row => string.Join("|", columns.Split(',').Select(c =>
            row[c] is JArray list ? string.Join(",", list.Select(x => x.First.First)) : row[c].ToString()))));
    }

    /// <summary>
    /// Each case gives route, body (null for GET), columns to read and the expected rows. For
    /// example, the first case counts loans per title: the C# book is on DK001 twice and DK002
    /// once, giving 3, while the paper's two DK003 loans include the cancelled one and the expected
    /// count is 1.
    /// </summary>
    [Theory]
    [InlineData("LibraryStatisticService/GetListThongKeSachMuonVaDocNhieuNhat", "{}", "ItemName,ArchiveTypeName,NumberOfBorrowings", "Lập trình C#|Sách|3;Báo Nhân Dân|Báo|1")]
    [InlineData("LibraryStatisticService/GetListThongKeSachMuonVaDocNhieuNhat", "{\"ArchiveTypeId\":\"" + Paper + "\"}", "ItemName,NumberOfBorrowings", "Báo Nhân Dân|1")]
    [InlineData("LibraryStatisticService/GetListBaoCaoDanhSachTaiLieuLuuThongNhieuNhat", null, "ItemId,ItemName,ArchiveTypeName,AuthorName,Quantity", "DK001|Lập trình C#|Sách|Tác giả A|2;DK002|Lập trình C#|Sách|Tác giả A|1;DK003|Báo Nhân Dân|Báo|Tòa soạn|1")]
    [InlineData("LibraryStatisticService/GetListThongKeSoGiaoNhanHoSoTaiLieu", "{}", "BorrowDate,Quantity", "2024-01-15T00:00:00|2;2024-02-10T00:00:00|2")]
    [InlineData("LibraryStatisticService/GetListThongKeSoGiaoNhanHoSoTaiLieu", "{\"DepartmentGroupId\":\"" + Dept2 + "\"}", "BorrowDate,Quantity", "2024-02-10T00:00:00|1")]
    [InlineData("LibraryStatisticService/GetListThongKeSoGiaoNhanHoSoTaiLieu", "{\"BorrowDateFrom\":\"2024-02-01\"}", "BorrowDate,Quantity", "2024-02-10T00:00:00|2")]
    [InlineData("LibraryStatisticService/GetListThongKeTongSoDKCBDangChoMuon", "{}", "ItemName,Quantity", "Lập trình C#|2;Báo Nhân Dân|1")]
    [InlineData("LibraryStatisticService/GetListThongKeTongSoDKCBDangChoMuon", "{\"BorrowDateTo\":\"2024-01-15\"}", "ItemName,Quantity", "Báo Nhân Dân|1")]
    [InlineData("LibraryStatisticService/GetListThongKeSoLuongDocGiaCapThe", "{}", "KyGiaoNhan,SoDocGia", "2024-01-10T00:00:00|2;2024-02-05T00:00:00|1")]
    [InlineData("LibraryStatisticService/GetListThongKeSoLuongDocGiaCapThe", "{\"DepartmentGroupId\":\"" + Dept1 + "\",\"ToDate\":\"2024-01-31\"}", "KyGiaoNhan,SoDocGia", "2024-01-10T00:00:00|1")]
    [InlineData("LibraryStatisticService/GetListThongKeTienCocPhat", "{}", "NgayMuon,TenDocGia,TienCoc,TienPhat", "2024-01-15T00:00:00|Nguyễn An|50000|10000;2024-02-10T00:00:00|Trần Bình|0|20000")]
    [InlineData("LibraryStatisticService/GetListThongKeTienCocPhat", "{\"ArchiveTypeId\":\"" + Paper + "\"}", "TenDocGia", "Nguyễn An")]
    [InlineData("LibraryStatisticService/GetListThongKeTienCocPhat", "{\"DepartmentGroupId\":\"" + Dept2 + "\"}", "TenDocGia", "Trần Bình")]
    [InlineData("LibraryStatisticService/GetListThongKeTheoLoaiThe", "{}", "LoaiThe,SoLuongThe", "Thẻ sinh viên|2;Thẻ cán bộ|1")]
    [InlineData("LibraryStatisticService/GetListThongKeTheoLoaiThe", "{\"ReaderCardTypeId\":\"" + Student + "\",\"FromDate\":\"2024-02-01\"}", "LoaiThe,SoLuongThe", "Thẻ sinh viên|1")]
    [InlineData("LibraryStatisticService/GetListThongKeBanDocKhongLuuThong", null, "SoThe,TenDocGia", "C003|Lê Chi")]
    [InlineData("LibraryStatisticService/GetListThongKeGhiMuon", null, "TenDocGia,SoLanGhiMuon", "Nguyễn An|2;Trần Bình|1")]
    [InlineData("LibraryStatisticService/GetListThongKeTinhHinhPhucVu", "{}", "LoaiTaiLieu,SoLuongDocGia", "Sách|2;Báo|1")]
    [InlineData("LibraryStatisticService/GetListThongKeTinhHinhPhucVu", "{\"DepartmentGroupId\":\"" + Dept2 + "\"}", "LoaiTaiLieu,SoLuongDocGia", "Sách|1")]
    [InlineData("LibraryStatisticService/GetListThongKeSuDungTaiLieu", "{}", "NgayMuon,DocGia,LoaiTaiLieu,SoLuongTaiLieu", "2024-01-15T00:00:00|Nguyễn An|Báo|1;2024-01-15T00:00:00|Nguyễn An|Sách|1;2024-02-10T00:00:00|Nguyễn An|Sách|1;2024-02-10T00:00:00|Trần Bình|Sách|1")]
    [InlineData("LibraryStatisticService/GetListThongKeSuDungTaiLieu", "{\"CategoryTypeId\":\"" + Paper + "\"}", "DocGia,LoaiTaiLieu", "Nguyễn An|Báo")]
    [InlineData("LibraryStatisticService/GetListThongKeTaiLieuKhongLuuThong", "{}", "MaTaiLieu,LoaiTaiLieu,TenTaiLieu", "R3|Sách|Toán cao cấp")]
    [InlineData("LibraryReportService/GetListSoMuonTheoKieuBanDoc", "{}", "SoThe,Gender,Birthdate,GroupName,LineItems", "C002|0|2001-05-02T00:00:00|Giảng viên|DK001;C001|1|2001-05-01T00:00:00|Sinh viên|DK001,DK003,DK002")]
    [InlineData("LibraryReportService/GetListSoMuonTheoKieuBanDoc", "{\"GroupId\":\"" + Group1 + "\",\"BorrowDateFrom\":\"2024-02-01\"}", "SoThe,LineItems", "C001|DK002")]
    [InlineData("LibraryReportService/GetListSoMuonTheoKieuBanDoc", "{\"UserId\":\"" + Reader2 + "\"}", "SoThe,LineItems", "C002|DK001")]
    [InlineData("LibraryReportService/GetListSoMuonTheoKieuBanDoc", "{\"CurrentPage\":2,\"PageSize\":1}", "SoThe,LineItems", "C001|DK001,DK003,DK002")]
    [InlineData("LibraryReportService/GetListSoTheoDoiCaBiet", "{}", "SoDKCB,TenSach,TenTacGia,NhaXuatBan,NoiXuatBan,NamXuatBan,DonGia", "DK001|Lập trình C#|Tác giả A|NXB Giáo dục|Hà Nội|2020|100000;DK002|Lập trình C#|Tác giả A|NXB Giáo dục|Hà Nội|2020|120000;DK003|Báo Nhân Dân|Tòa soạn|NXB Giáo dục|Hà Nội|2020|120000;DK004|Toán cao cấp|Tác giả B|NXB Giáo dục|Hà Nội|2020|120000")]
    [InlineData("LibraryReportService/GetListSoTheoDoiCaBiet", "{\"FromDate\":\"2024-02-06\",\"PageSize\":1}", "SoDKCB,NgayTao", "DK003|2024-02-06T00:00:00")]
    [InlineData("LibraryStatisticService/GetListThongKeLuotMuonTaiLieu", "{\"CurrentPage\":1,\"PageSize\":2,\"MetaDataQueries\":[{\"Filters\":[]}]}", "Dkcb,Title,Classify,BorrowNumber", "DK003|Báo Nhân Dân - Trần Bình|005 / L123|2;DK001|Lập trình C# - Trần Bình|005 / L123|2")]
    [InlineData("AdditionalManagementService/GetListThongKeTiLeDatMuon", "{}", "MaBienMuc,NhanDe,TacGia,KieuTaiLieu,TiLeDatMuon", "R1|Lập trình C#|Tác giả A|Sách|150;R2|Báo Nhân Dân|Tòa soạn|Báo|100;R3|Toán cao cấp|Tác giả B|Sách|0")]
    [InlineData("AdditionalManagementService/GetListThongKeTiLeDatMuon", "{\"FromDate\":\"2024-02-01\",\"Rate\":50}", "MaBienMuc,TiLeDatMuon", "R1|100")]
    public async Task ListHoldsTheRowsTheDataImplies(string route, string body, string columns, string expected)
    {
        // The comparison is on the whole flattened string, so row order, column order and cell
        // formatting all have to match.
        Assert.Equal(expected, await Rows(route, body, columns));
    }
}
