/*
 * Seeds two archive-type categories, four records and four copies through the node service, then
 * checks the seed from several sides: statistic and report routes, raw index-query routes, and the
 * search services resolved from the app's container. Each test calls SeedAsync first, directly or
 * through PostAsync. SeedAsync returns early once any node exists, so the class's shared factory
 * database is seeded by whichever test runs first. Rows turns a JSON array into sorted "key:count"
 * strings, so the assertions do not depend on the order a route returns its rows.
 */
using System.Text;
using GALREVAN.BaseService.Entities;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Business.SearchServices;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SearchService.Business;
using GALREVAN.SLibrary.Business.SearchServices;
using GALREVAN.SLibrary.DB;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.Model;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace SLibrary.Tests;

/// <summary>
/// Records and copies of two archive types, saved through the node service (which indexes them),
/// read back through the search-index jobs and the search services.
/// </summary>
public class SearchTests : IClassFixture<SLibraryFactory>
{
    /// <summary>
    /// Static so every test instance that xUnit creates gets the same ids as the instance that did
    /// the seeding. Book and Magazine become category ids and archive types; StoreA and StoreB go
    /// into each copy's 952b field and are used as the BaseOrganizationId filter.
    /// </summary>
    private static readonly Guid Book = Guid.NewGuid(), Magazine = Guid.NewGuid(), StoreA = Guid.NewGuid(), StoreB = Guid.NewGuid();
    private static readonly Guid R1 = Guid.NewGuid(), R2 = Guid.NewGuid(), R3 = Guid.NewGuid();
    /// <summary>
    /// One factory, and so one database, storage folder and index name, is shared by every test in
    /// this class.
    /// </summary>
    private readonly SLibraryFactory _factory;

    public SearchTests(SLibraryFactory factory)
    {
        _factory = factory;
    }

    // R1, R2 books (Jan, Mar 2024), R3 a magazine (Feb 2024), R4 of no archive type (Apr 2024); copies: two of R1 in store A, one of
    // R2 in store B, one of R3 in store B.
    private async Task SeedAsync()
    {
        // A scope is needed because the DbContext and node service are resolved as scoped
        // services, not from the root provider.
        using var scope = _factory.Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<SLibraryDbContext>();
        // Any node at all means an earlier test has already seeded, so the data is not saved
        // twice.
        if (context.Nodes.Any()) return;
        // Categories are typed "filenet-archive-type". The report route filters by their Code, and
        // the statistic rows show their Name.
        context.BaseCategories.AddRange(
            new BaseCategoryEntity { Id = Book, ApplicationId = _factory.ApplicationId, Type = "filenet-archive-type", Code = "SYSTEM_ID_01", Name = "Sách" },
            new BaseCategoryEntity { Id = Magazine, ApplicationId = _factory.ApplicationId, Type = "filenet-archive-type", Code = "SYSTEM_ID_02", Name = "Báo, tạp chí" });
        // Saved before any node, so the categories are in the database when records and copies
        // that refer to them are saved and indexed.
        await context.SaveChangesAsync();

        // A record keeps its archive type under ArchiveTypeId (an empty string for R4) and its
        // author under 100a. The index tests expect that author back as TacGia. The creation date
        // is the 10th of the given month of 2024, which drives the date filters.
        NodeEntity Record(Guid id, string code, Guid? archiveType, string author, int month) => new()
        {
            Id = id, Code = code, Name = "Title " + code, Type = "filenet-record", CreatedOnDate = new DateTime(2024, month, 10),
            MetadataObj = new() { new MetaField { FieldName = "ArchiveTypeId", FieldValues = archiveType?.ToString() ?? "" } },
            MetadataContentObj = new() { new MetaField { FieldName = "100a", FieldValues = author } }
        };
        // A copy gets a random "DKCB-" code of six hex characters. It points to its record by
        // ParentId and carries archive type (952y), store id (952b) and store name (852b). Its
        // date is the 20th of the month, so "from 1 Feb" excludes R1's January copies.
        NodeEntity Copy(Guid parent, Guid archiveType, Guid store, string storeName, int month) => new()
        {
            ParentId = parent, Code = "DKCB-" + Guid.NewGuid().ToString("N")[..6], Type = "variant", CreatedOnDate = new DateTime(2024, month, 20),
            MetadataObj = new()
            {
                new MetaField { FieldName = "952y", FieldValues = archiveType.ToString() },
                new MetaField { FieldName = "952b", FieldValues = store.ToString() },
                new MetaField { FieldName = "852b", FieldValues = storeName }
            }
        };
        // Records are saved in a call before the copies, so each copy's parent is already saved
        // when the copy is.
        var nodeService = scope.ServiceProvider.GetRequiredService<INodeService>();
        await nodeService.SaveAsync(_factory.ApplicationId, new List<NodeEntity>
        {
            Record(R1, "R1", Book, "Author One", 1), Record(R2, "R2", Book, "Author Two", 3), Record(R3, "R3", Magazine, "Author Three", 2),
            Record(Guid.NewGuid(), "R4", null, "", 4)
        }, null);
        // Copies per store: A has 2 (both R1), B has 2 (R2, R3). Per archive type: Sách has 3,
        // Báo, tạp chí has 1.
        await nodeService.SaveAsync(_factory.ApplicationId, new[]
        {
            Copy(R1, Book, StoreA, "Store A", 1), Copy(R1, Book, StoreA, "Store A", 1), Copy(R2, Book, StoreB, "Store B", 3), Copy(R3, Magazine, StoreB, "Store B", 2)
        }, false, null);
    }

    /// <summary>
    /// Seeds if needed, then posts the body as Newtonsoft-serialized JSON to
    /// /api/{application}/{route}. It throws on any non-success status and returns the parsed
    /// response.
    /// </summary>
    private async Task<JToken> PostAsync(string route, object body)
    {
        await SeedAsync();
        var response = await _factory.CreateClient().PostAsync($"/api/{_factory.ApplicationId}/{route}",
            new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
        response.EnsureSuccessStatusCode();
        return JToken.Parse(await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Order-free view of a result: each row becomes "key:count", sorted ordinally.
    /// </summary>
    private static List<string> Rows(JToken rows, string key, string count) =>
        rows.Select(x => $"{x[key]}:{x[count]}").OrderBy(x => x).ToList();

    [Fact]
    public async Task RecordsAreCountedByArchiveTypeWithinTheDatesAndType()
    {
        // No filter: R1 and R2 are books and R3 a magazine, while R4, with no archive type, is
        // counted nowhere.
        Assert.Equal(new[] { "Báo, tạp chí:1", "Sách:2" }, Rows(await PostAsync("LibraryStatisticService/GetListThongKeTaiLieu", new { }), "LoaiHinhTaiLieu", "SoLuongTaiLieu"));
        // 1 Feb to 31 Mar keeps R3 (10 Feb) and R2 (10 Mar) and drops R1 (10 Jan), so one of each
        // type.
        Assert.Equal(new[] { "Báo, tạp chí:1", "Sách:1" }, Rows(await PostAsync("LibraryStatisticService/GetListThongKeTaiLieu",
            new { FromDate = new DateTime(2024, 2, 1), ToDate = new DateTime(2024, 3, 31) }), "LoaiHinhTaiLieu", "SoLuongTaiLieu"));
        Assert.Equal(new[] { "Sách:2" }, Rows(await PostAsync("LibraryStatisticService/GetListThongKeTaiLieu", new { ArchiveTypeId = Book }), "LoaiHinhTaiLieu", "SoLuongTaiLieu"));
    }

    [Fact]
    public async Task CopiesAreCountedByStoreAndByCatalogue()
    {
        Assert.Equal(new[] { "Store A:2", "Store B:2" }, Rows(await PostAsync("LibraryStatisticService/GetListThongKeDBCKTheoKho", new { }), "KhoTaiLieu", "SoLuongTaiLieu"));
        // Only store B's copies: R2's and R3's, giving 2.
        Assert.Equal(new[] { "Store B:2" }, Rows(await PostAsync("LibraryStatisticService/GetListThongKeDBCKTheoKho", new { BaseOrganizationId = StoreB }), "KhoTaiLieu", "SoLuongTaiLieu"));
        // By catalogue: two R1 copies plus one R2 copy give Sách 3, and R3's copy gives Báo, tạp
        // chí 1.
        Assert.Equal(new[] { "Báo, tạp chí:1", "Sách:3" }, Rows(await PostAsync("LibraryStatisticService/GetListThongKeDBCKDanhMucSo", new { }), "LoaiTaiLieu", "SoLuongTaiLieu"));
        // From 1 Feb, R1's copies (20 Jan) drop out and R2's (20 Mar) stays, so Sách counts 1.
        Assert.Equal(new[] { "Sách:1" }, Rows(await PostAsync("LibraryStatisticService/GetListThongKeDBCKDanhMucSo",
            new { ArchiveTypeId = Book, FromDate = new DateTime(2024, 2, 1) }), "LoaiTaiLieu", "SoLuongTaiLieu"));
    }

    [Fact]
    public async Task MagazineRegisterListsTheRecordsOfTheTypesAskedForPageByPage()
    {
        var magazines = await PostAsync("LibraryReportService/GetListThongKeSoTheoDoiBaoTapChi", new { ArchiveTypeCodes = new[] { "SYSTEM_ID_02" } });
        // Only R3 has code SYSTEM_ID_02; its row's property values, in order, are code, title,
        // author and type name.
        Assert.Equal("R3|Title R3|Author Three|Báo, tạp chí", string.Join("|", ((JObject)magazines["Content"][0]).PropertyValues().Select(x => (string)x)));
        Assert.Single(magazines["Content"]);

        // Both codes match R1, R2 and R3. Three records in pages of 2 give 2 pages, and page 2
        // holds one record.
        var all = await PostAsync("LibraryReportService/GetListThongKeSoTheoDoiBaoTapChi",
            new { ArchiveTypeCodes = new[] { "SYSTEM_ID_01", "SYSTEM_ID_02" }, CurrentPage = 2, PageSize = 2 });
        Assert.Equal(2, (int)all["TotalPages"]);
        // The expected record is the one whose id sorts last as an ordinal string, i.e. this route
        // orders by id.
        var lastById = new[] { (R1, "R1"), (R2, "R2"), (R3, "R3") }.OrderBy(x => x.Item1.ToString(), StringComparer.Ordinal).Last().Item2;
        Assert.Equal(new[] { lastById }, all["Content"].Select(x => (string)x["MaSach"]));
    }

    [Fact]
    public async Task RawQueriesReachTheIndex()
    {
        await SeedAsync();
        // A term query on the variant type with size 0, so only the hit total matters. It is
        // URL-escaped into the body query parameter.
        var body = Uri.EscapeDataString("{\"query\":{\"term\":{\"objectType.keyword\":\"variant\"}},\"size\":0}");
        var raw = await _factory.CreateClient().GetStringAsync($"/api/{_factory.ApplicationId}/NodeExtendService/GetAllNodesES?body={body}");
        // The route returns a JSON string that itself holds the search response, so it is parsed
        // twice. The total of 4 is the four copies.
        Assert.Equal(4, (int)JObject.Parse(JToken.Parse(raw).Value<string>())["hits"]["total"]["value"]);

        // TacGia holds the 100a author, so only R2 has "Author Two".
        var result = await PostAsync("NodeExtendService/GetESQueryResult", new { query = new { term = new Dictionary<string, string> { ["additionProperties.TacGia.keyword"] = "Author Two" } } });
        Assert.Equal(new[] { R2.ToString() }, JObject.Parse(result.Value<string>())["hits"]["hits"].Select(x => (string)x["_id"]));
    }

    [Fact]
    public async Task SearchServicesPageFilterAndLoadNodesInIndexOrder()
    {
        await SeedAsync();
        using var scope = _factory.Services.CreateScope();
        var library = scope.ServiceProvider.GetRequiredService<ILibrarySearchService>();
        var page = await library.FilterAsync(_factory.ApplicationId, new FileSearchQueryModel { CurrentPage = 1, PageSize = 2 }, false);
        // R1 (January) comes before R3 (February), in the order of their creation dates, and there
        // are two pages of two.
        Assert.Equal(new[] { "R1", "R3" }, page.Content.Select(x => x.Code));
        Assert.Equal(2, page.TotalPages);
        // ListIds narrows the filter to R2; the loaded node still carries its single content
        // field, the author.
        var listed = await library.FilterAsync(_factory.ApplicationId, new NodeImportFilePhichModel { CurrentPage = 1, PageSize = 10, ListIds = new() { R2.ToString() } }, false);
        Assert.Equal("Author Two", listed.Content.Single().MetadataContentObj.Single().FieldValues);

        // Page 2 of records in pages of 2 holds the third and fourth: R2 (March) and R4 (April).
        // R4 has no author or archive type, so its last three fields come back empty.
        var documents = await scope.ServiceProvider.GetRequiredService<ISearchService>()
            .FilterAsync(new SearchDocumentQueryModel { ApplicationId = _factory.ApplicationId, ObjectType = "filenet-record", CurrentPage = 2, PageSize = 2 });
        Assert.Equal("R2|Author Two|SYSTEM_ID_01|Sách,R4|||", string.Join(",", documents.Content.Select(x =>
            $"{x.AdditionProperties["Code"]}|{x.AdditionProperties["TacGia"]}|{x.AdditionProperties["loaitailieu"]}|{x.AdditionProperties["tenloaitailieu"]}")));

        // ParentId R1 returns R1's children; both copies say Store A in 852b.
        var copies = await scope.ServiceProvider.GetRequiredService<IFileSearchService>()
            .FilterAsync(new FileSearchQueryModel { ApplicationId = _factory.ApplicationId, ParentId = R1, CurrentPage = 1, PageSize = 10 }, null);
        Assert.Equal(2, copies.Content.Count(x => x.ObjectType == "variant" && (string)x.Metadata["852b"] == "Store A"));
        // An application id nothing was saved under yields an empty page rather than an error.
        Assert.Empty((await scope.ServiceProvider.GetRequiredService<IFileSearchService>()
            .FilterAsync(new FileSearchQueryModel { ApplicationId = Guid.NewGuid(), CurrentPage = 1, PageSize = 10 }, null)).Content);
    }
}
