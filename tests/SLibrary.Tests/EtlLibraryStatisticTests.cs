/*
 * Posts the monthly library statistics routes and their repository, then checks the figures.
 * Saving a month or a whole year computes counts from borrow orders, users and catalogue nodes and
 * stores them as rows. Reading a year returns one merged figure set, and the queued job saves a
 * month in the background. The seed mixes entries inside and outside the counted month, times late
 * on that month's last day, and entries that the figures leave out: a supplier order, a staff user
 * and a record collection.
 */
using System.Text;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Identity.DB.Entities;
using GALREVAN.Identity.Entities.Enums;
using GALREVAN.OrderService.Entities;
using GALREVAN.OrderService.Entities.Enums;
using GALREVAN.SLibrary.DB;
using GALREVAN.SLibrary.Entities;
using GALREVAN.SLibrary.Entities.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace SLibrary.Tests;

/// <summary>
/// The monthly statistics through their routes, on loans, readers and records of March 2024 and
/// April 2024 (the other month), some on the last day of March after midnight, plus a supplier
/// order, a staff account and a record collection that no figure counts.
/// </summary>
public class EtlLibraryStatisticTests : IClassFixture<SLibraryFactory>
{
    /// <summary>
    /// Uses the local date at 08:00 with a Z suffix. Orders with this NgayMuon count as borrowed
    /// today whatever month they were created in, so C3's order from the following month still
    /// counts in the March row.
    /// </summary>
    private static readonly string Today = DateTime.Now.ToString("yyyy-MM-dd") + "T08:00:00.000Z";
    /// <summary>
    /// Fixed group ids let the reader counts be checked against known keys.
    /// </summary>
    private static readonly Guid Students = Guid.NewGuid();
    private static readonly Guid Teachers = Guid.NewGuid();

    private readonly SLibraryFactory _factory;
    private readonly HttpClient _client;

    public EtlLibraryStatisticTests(SLibraryFactory factory)
    {
        _factory = factory;
        _client = factory.CreateClient();
        using var scope = factory.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<SLibraryDbContext>();
        // The seed is written only when no order group exists for any application, because each
        // test gets a new instance over the same database.
        if (!db.OrderGroups.Any())
        {
            Seed(db, factory.ApplicationId);
        }
    }

    [Fact]
    public async Task SavingAMonthCountsOnlyThatMonthsData()
    {
        // Month 3 saves only that month and returns the saved rows.
        var saved = JsonConvert.DeserializeObject<List<EtlLibraryStatistic>>(await Post("EtlLibraryStatisticService/SaveAsync", "{\"Month\":3,\"Year\":2024}"));

        AssertMarch(Assert.Single(saved));
        // The stored row must carry the same figures as the returned one.
        AssertMarch(Assert.Single(await Rows(3, 2024)));

        // More than 99 new readers in one month are all counted.
        using (var scope = _factory.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<SLibraryDbContext>();
            // 120 readers are created in a month with no other data. Taking i % 28 keeps the day
            // between 1 and 28.
            db.IdmUsers.AddRange(Enumerable.Range(1, 120).Select(i => User(_factory.ApplicationId, UserTypeEnum.Reader, Students, "Students", new DateTime(2028, 7, 1 + i % 28))));
            db.SaveChanges();
        }
        var july = JsonConvert.DeserializeObject<List<EtlLibraryStatistic>>(await Post("EtlLibraryStatisticService/SaveAsync", "{\"Month\":7,\"Year\":2028}"));
        // All 120 readers land in one group count, so no page size cuts the users read.
        Assert.Equal(new[] { $"{Students}|Students|120" }, Counts(Assert.Single(july).ReaderCountObjs));
    }

    [Fact]
    public async Task ReadingAYearMergesItsMonths()
    {
        // Month 0 stands for the whole year: the save writes twelve rows, months 1 to 12.
        var saved = JsonConvert.DeserializeObject<List<EtlLibraryStatistic>>(await Post("EtlLibraryStatisticService/SaveAsync", "{\"Month\":0,\"Year\":2024}"));
        Assert.Equal(Enumerable.Range(1, 12), saved.Select(x => x.Month));
        Assert.Equal(12, (await Rows(0, 2024)).Count);

        var year = JsonConvert.DeserializeObject<EtlLibraryStatistic>(await Post("EtlLibraryStatisticService/GetAsync", "{\"Month\":0,\"Year\":2024}"));
        Assert.Equal((0, 2024, 2, 3, 3, 3), (year.Month, year.Year, year.BorrowedForDay, year.BooksDueWithin7Days, year.RegisterPendingBorrow, year.RegisterIndividual));
        // The year's reader and book lists are merged by key. The April reader raises Teachers to
        // 2, and the April record raises a2 to 2.
        Assert.Equal(new[] { $"{Students}|Students|2", $"{Teachers}|Teachers|2" }.OrderBy(x => x), Counts(year.ReaderCountObjs));
        Assert.Equal(new[] { "a1|Sách|2", "a2|Báo|2" }, Counts(year.BooksCountObjs));
        // Borrowed copies by archive type: March's three Sách lines plus C3's Sách line give 4,
        // and Báo stays at 1.
        Assert.Equal(new[] { "Báo|Báo|1", "Sách|Sách|4" }, Counts(year.BorrowedBooksCountObjs));

        // A year with no stored rows answers with an empty body instead of a zeroed row.
        Assert.Equal("", await Post("EtlLibraryStatisticService/GetAsync", "{\"Month\":0,\"Year\":2031}"));
    }

    [Fact]
    public async Task QueuedJobSavesTheMonthOfTheDate()
    {
        using (var scope = _factory.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<SLibraryDbContext>();
            // Removes any stored March row so that the polling below can only find the row the job
            // writes.
            await db.EtlLibraryStatistics.Where(x => x.Year == 2024 && x.Month == 3).ExecuteDeleteAsync();
        }

        // The route returns before the job has saved, which is why the test polls afterwards.
        await Post("EtlLibraryStatisticService/JobSaveAsync?date=2024-03-20", "");

        var rows = await Rows(3, 2024);
        // Polls up to 100 times at 200 ms, about 20 seconds, and stops as soon as a row appears.
        for (var i = 0; i < 100 && rows.Count == 0; i++)
        {
            await Task.Delay(200);
            rows = await Rows(3, 2024);
        }
        AssertMarch(Assert.Single(rows));
    }

    [Fact]
    public async Task RepositoryReplacesTheRowOfTheSameMonth()
    {
        // The repository stores rows as given. The second call replaces month 5 and leaves month 6
        // unchanged.
        await Post("EtlLibraryStatisticRepository/SaveAsync", "[{\"Month\":5,\"Year\":2030,\"RegisterIndividual\":1},{\"Month\":6,\"Year\":2030,\"RegisterIndividual\":2}]");
        await Post("EtlLibraryStatisticRepository/SaveAsync", "[{\"Month\":5,\"Year\":2030,\"RegisterIndividual\":7}]");

        var may = JsonConvert.DeserializeObject<List<EtlLibraryStatistic>>(await Post("EtlLibraryStatisticRepository/GetAsync", "{\"Month\":5,\"Year\":2030}"));
        Assert.Equal(7, Assert.Single(may).RegisterIndividual);
        // Month 0 returns every stored month of the year.
        var year = JsonConvert.DeserializeObject<List<EtlLibraryStatistic>>(await Post("EtlLibraryStatisticRepository/GetAsync", "{\"Month\":0,\"Year\":2030}"));
        Assert.Equal(new[] { "5:7", "6:2" }, year.Select(x => $"{x.Month}:{x.RegisterIndividual}").OrderBy(x => x));
    }

    // Borrowers today: C1 (two loans) and C3 (an April loan); due within 7 days: O1's two copies and
    // O3's one; pending: O1 and O2 (on the 31st, 18:00).
    private static void AssertMarch(EtlLibraryStatistic row)
    {
        // The staff user is not counted, so Teachers stays at 1, and the collection node is not
        // counted, so a2 stays at 1.
        Assert.Equal((3, 2024, 2, 3, 2, 2), (row.Month, row.Year, row.BorrowedForDay, row.BooksDueWithin7Days, row.RegisterPendingBorrow, row.RegisterIndividual));
        Assert.Equal(new[] { $"{Students}|Students|2", $"{Teachers}|Teachers|1" }.OrderBy(x => x), Counts(row.ReaderCountObjs));
        Assert.Equal(new[] { "a1|Sách|2", "a2|Báo|1" }, Counts(row.BooksCountObjs));
        // Sách 3 is C1's two Sách lines plus C2's one. The supplier order C4 adds nothing.
        Assert.Equal(new[] { "Báo|Báo|1", "Sách|Sách|3" }, Counts(row.BorrowedBooksCountObjs));
    }

    private static IEnumerable<string> Counts(List<LibraryCount> counts)
    {
        // The pairs are sorted so that the comparison does not depend on the order the service
        // returns.
        return counts.Select(x => $"{x.Key}|{x.Label}|{x.Value}").OrderBy(x => x);
    }

    private async Task<List<EtlLibraryStatistic>> Rows(int month, int year)
    {
        using var scope = _factory.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<SLibraryDbContext>();
        // Month 0 selects the whole year, the same way the routes treat it.
        return await db.EtlLibraryStatistics.AsNoTracking().Where(x => x.Year == year && (month == 0 || x.Month == month)).ToListAsync();
    }

    private async Task<string> Post(string route, string json)
    {
        var response = await _client.PostAsync($"/api/{_factory.ApplicationId}/{route}", new StringContent(json, Encoding.UTF8, "application/json"));
        // Any non-success status throws, so a failed route fails the test.
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsStringAsync();
    }

    private static void Seed(SLibraryDbContext db, Guid app)
    {
        // Due dates are relative to now, so "within 7 days" holds on any run. C1's two lines at +3
        // days and C2's line at +5 count. The +20 order, the null due date and the supplier order
        // at +2 do not.
        var now = DateTime.UtcNow;
        db.OrderGroups.AddRange(
            Order(app, "borrow", "C1", new DateTime(2024, 3, 5), OrderStatusEnum.Initialized, Today, now.AddDays(3), "Sách", "Sách"),
            Order(app, "borrow", "C1", new DateTime(2024, 3, 31, 18, 0, 0), OrderStatusEnum.Initialized, Today, now.AddDays(20), "Báo"),
            Order(app, "borrow", "C2", new DateTime(2024, 3, 10), OrderStatusEnum.Completed, "2024-03-10T08:00:00.000Z", now.AddDays(5), "Sách"),
            Order(app, "borrow", "C3", new DateTime(2024, 4, 1), OrderStatusEnum.Initialized, Today, null, "Sách"),
            Order(app, "supplier", "C4", new DateTime(2024, 3, 6), OrderStatusEnum.Initialized, Today, now.AddDays(2), "Sách"));
        db.IdmUsers.AddRange(
            User(app, UserTypeEnum.Reader, Students, "Students", new DateTime(2024, 3, 1)),
            User(app, UserTypeEnum.Reader, Students, "Students", new DateTime(2024, 3, 31, 20, 0, 0)),
            User(app, UserTypeEnum.Reader, Teachers, "Teachers", new DateTime(2024, 3, 15)),
            User(app, UserTypeEnum.Staff, Teachers, "Teachers", new DateTime(2024, 3, 15)),
            User(app, UserTypeEnum.Reader, Teachers, "Teachers", new DateTime(2024, 4, 2)));
        // Variant nodes are copies. Only filenet-record nodes count by archive type, so the
        // collection node with the same a2 type adds nothing.
        db.Nodes.AddRange(
            Node(app, "variant", new DateTime(2024, 3, 1), null, null),
            Node(app, "variant", new DateTime(2024, 3, 31, 23, 30, 0), null, null),
            Node(app, "variant", new DateTime(2024, 4, 10), null, null),
            Node(app, "filenet-record", new DateTime(2024, 3, 4), "a1", "Sách"),
            Node(app, "filenet-record", new DateTime(2024, 3, 20), "a1", "Sách"),
            Node(app, "filenet-record", new DateTime(2024, 3, 21), "a2", "Báo"),
            Node(app, "filenet-record", new DateTime(2024, 4, 21), "a2", "Báo"),
            Node(app, "filenet-record-collection", new DateTime(2024, 3, 21), "a2", "Báo"));
        db.SaveChanges();
    }

    /// <summary>
    /// OrderNumber joins the customer and the day, so C1 on day 5 becomes C15. Each archive type
    /// becomes one line item of quantity 1 with the order's status.
    /// </summary>
    private static OrderGroupEntity Order(Guid app, string type, string customer, DateTime created, OrderStatusEnum status, string borrowedOn, DateTime? dueOn, params string[] archiveTypes)
    {
        var order = new OrderGroupEntity
        {
            Id = Guid.NewGuid(), ApplicationId = app, Type = type, OrderNumber = customer + created.Day, CustomerId = customer,
            CreatedOnDate = created, StatusEnumObj = status, CustomTermEndDate = dueOn,
            MetadataContentObjs = new List<MetaField> { new MetaField { FieldName = "NgayMuon", FieldValues = borrowedOn } }
        };
        order.OrderForms.Add(new OrderFormEntity
        {
            Id = Guid.NewGuid(), Name = "borrow",
            LineItems = archiveTypes.Select(x => new BaseOrderLineItemEntity
            {
                Id = Guid.NewGuid(), ApplicationId = app, ItemId = Guid.NewGuid().ToString("N")[..8], Quantity = 1, OrderStatusObj = status,
                MetadataContentObjs = new List<MetaField> { new MetaField { FieldName = "ArchiveTypeId", FieldValues = x, FieldValueTexts = x } }
            }).ToList()
        });
        return order;
    }

    private static IdmUser User(Guid app, UserTypeEnum type, Guid group, string groupName, DateTime created)
    {
        return new IdmUser
        {
            Id = Guid.NewGuid(), ApplicationId = app, UserName = Guid.NewGuid().ToString("N"), Type = type, GroupId = group, GroupName = groupName,
            CreatedOnDate = created
        };
    }

    /// <summary>
    /// Nodes without an archive type get no metadata list at all.
    /// </summary>
    private static NodeEntity Node(Guid app, string type, DateTime created, string archiveType, string archiveTypeName)
    {
        return new NodeEntity
        {
            Id = Guid.NewGuid(), ApplicationId = app, Type = type, Code = Guid.NewGuid().ToString("N")[..8], CreatedOnDate = created,
            MetadataObj = archiveType == null ? null : new List<MetaField> { new MetaField { FieldName = "ArchiveTypeId", FieldValues = archiveType, FieldValueTexts = archiveTypeName } }
        };
    }
}
