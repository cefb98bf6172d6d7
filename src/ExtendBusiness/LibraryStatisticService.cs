/*
 * Builds library report data for one application from two sources: stored procedures run through
 * Dapper on the EF Core context's connection, and aggregation-only Elasticsearch requests sent
 * through the node extend service. Most procedure-backed methods copy query-model fields into
 * named parameters and return the mapped rows as they are. A few group or count those rows in
 * memory first. The search-backed methods pair a private request builder with a public method that
 * reads the terms-aggregation buckets and, for archive types, looks up names from the base
 * category service. Paged methods load every row and apply Skip/Take in memory, so totals count
 * the whole result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Microsoft.EntityFrameworkCore;
using Nest;
using Newtonsoft.Json;
using GALREVAN.SLibrary.Models.ExtendModels;
using GALREVAN.BaseCategory.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities.Metadata.Extensions;
using GALREVAN.Metadata.Models.Query;
using GALREVAN.OrderService.Business;
using GALREVAN.SLibrary.DB;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using GALREVAN.SLibrary.ExtendBusiness.Models.DKCBDanhMucSo;
using GALREVAN.SLibrary.ExtendBusiness.Models.DKCBTheoKho;
using GALREVAN.SLibrary.ExtendBusiness.NodeExtend;
using GALREVAN.SearchService.Entities;

namespace GALREVAN.SLibrary.ExtendBusiness;

public class LibraryStatisticService : ILibraryStatisticService
{
    
    /// <summary>
    /// The underlying connection is handed to Dapper for every stored procedure call. Dapper opens
    /// it for the call when it is closed and closes it again afterwards.
    /// </summary>
    private readonly SLibraryDbContext _dbContext;
    private readonly IBaseCategoryService _baseCategoryService;
    private readonly INodeExtendService _extendNodeService;
    private readonly IOrderLineItemService _orderLineItemService;
    /// <summary>
    /// objectType values that the search builders require: record documents for the archive-type
    /// counts, variant documents for the two DKCB counts.
    /// </summary>
    private readonly string FilenetRecordType = "filenet-record";
    private readonly string VariantType = "variant";

    private readonly string BaseOrganizationType = "organization";

    /// <summary>
    /// Category type passed to ListAllAsync to fetch archive types, whose Ids are compared with
    /// aggregation bucket keys.
    /// </summary>
    private readonly string ArchiveType = "filenet-archive-type";

    public LibraryStatisticService(
        SLibraryDbContext dbContext,
        INodeExtendService extendNodeService,
        IBaseCategoryService baseCategoryService,
        IOrderLineItemService orderLineItemService
        )
    {
        _dbContext = dbContext;
        _extendNodeService = extendNodeService;
        _baseCategoryService = baseCategoryService;
        _orderLineItemService = orderLineItemService;
    }

    /// <summary>
    /// Runs ThongKeSachMuonVaDocNhieuNhat with the application and the optional archive type. Rows
    /// are mapped to the response model by column name and returned unchanged.
    /// </summary>
    public async Task<IEnumerable<ThongKeSachMuonVaDocNhieuNhatResponseModel>> GetListThongKeSachMuonVaDocNhieuNhat(Guid applicationId, ThongKeSachMuonVaDocNhieuNhatQueryModel queryModel)
    {
        queryModel.ArchiveTypeId ??= null;
        
        var parameters = new DynamicParameters();
        parameters.Add("ApplicationId", applicationId);
        parameters.Add("ArchiveTypeId", queryModel.ArchiveTypeId);
        return await _dbContext.Database.GetDbConnection().QueryAsync<ThongKeSachMuonVaDocNhieuNhatResponseModel>("ThongKeSachMuonVaDocNhieuNhat", param: parameters, commandType: CommandType.StoredProcedure);
    }




    /// <summary>
    /// Runs ThongKeSoGiaoNhanHoSoTaiLieu filtered by borrow-date bounds and department group, and
    /// returns its rows unchanged.
    /// </summary>
    public async Task<IEnumerable<ThongKeSoGiaoNhanHoSoTaiLieuResponseModel>> 
        GetListThongKeSoGiaoNhanHoSoTaiLieu(Guid applicationId, ThongKeSoGiaoNhanHoSoTaiLieuQueryModel queryModel)
    {
        queryModel.BorrowDateFrom ??= null;
        queryModel.BorrowDateTo ??= null;
        var parameters = new DynamicParameters();
        parameters.Add("ApplicationId", applicationId);
        // Dates go to the procedure as strings in the sortable "s" pattern (date and time, no
        // offset), or as null when unset.
        parameters.Add("BorrowDateFrom", queryModel.BorrowDateFrom?.ToString("s"));
        parameters.Add("BorrowDateTo", queryModel.BorrowDateTo?.ToString("s"));
        parameters.Add("DepartmentGroupId", queryModel.DepartmentGroupId);
        return await _dbContext.Database.GetDbConnection().QueryAsync<ThongKeSoGiaoNhanHoSoTaiLieuResponseModel>("ThongKeSoGiaoNhanHoSoTaiLieu", param: parameters, commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// Same date handling as the previous method, without a department group. Rows from
    /// ThongKeTongSoDKCBDangChoMuon are returned unchanged.
    /// </summary>
    public async Task<IEnumerable<ThongKeTongSoDKCBDangChoMuonResponseModel>> 
        GetListThongKeTongSoDKCBDangChoMuon(Guid applicationId, ThongKeTongSoDKCBDangChoMuonQueryModel queryModel)
    {
        queryModel.BorrowDateFrom ??= null;
        queryModel.BorrowDateTo ??= null;
        
        var parameters = new DynamicParameters();
        parameters.Add("ApplicationId", applicationId);
        parameters.Add("BorrowDateFrom", queryModel.BorrowDateFrom?.ToString("s"));
        parameters.Add("BorrowDateTo", queryModel.BorrowDateTo?.ToString("s"));
        return await _dbContext.Database.GetDbConnection().QueryAsync<ThongKeTongSoDKCBDangChoMuonResponseModel>("ThongKeTongSoDKCBDangChoMuon", param: parameters, commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// No filters are sent beyond the application id. The procedure's rows are returned as they
    /// are.
    /// </summary>
    public async Task<IEnumerable<BaoCaoDanhSachTaiLieuLuuThongNhieuNhatResponseModel>> 
        GetListBaoCaoDanhSachTaiLieuLuuThongNhieuNhat(Guid applicationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("ApplicationId", applicationId);
        return await _dbContext.Database.GetDbConnection().QueryAsync<BaoCaoDanhSachTaiLieuLuuThongNhieuNhatResponseModel>("BaoCaoDanhSachTaiLieuLuuThongNhieuNhat", param: parameters, commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// Sends borrow-date bounds, group and user to the procedure. Paging values are not sent,
    /// because paging is done here after grouping.
    /// </summary>
    public async Task<Pagination<BaoCaoSoMuonTheoKieuBanDocResponseModel>> 
        GetListSoMuonTheoKieuBanDoc(Guid applicationId, BaoCaoSoMuonTheoKieuBanDocQueryModel queryModel)
    {
        // Defaults give page 1 with 20 readers when the caller sends no paging values.
        queryModel.CurrentPage ??= 1;
        queryModel.PageSize ??= 20;
        queryModel.BorrowDateFrom ??= null;
        queryModel.BorrowDateTo ??= null;
        queryModel.GroupId ??= null;
        queryModel.UserId ??= null;
        var parameters = new DynamicParameters();
        parameters.Add("ApplicationId", applicationId);
        parameters.Add("BorrowDateFrom", queryModel.BorrowDateFrom?.ToString("s"));
        parameters.Add("BorrowDateTo", queryModel.BorrowDateTo?.ToString("s"));
        parameters.Add("GroupId", queryModel.GroupId);
        parameters.Add("UserId", queryModel.UserId);
        // Rows carry reader fields and loan fields side by side. The grouping below folds together
        // rows that share all seven reader fields, so rows for one reader that differ in any of
        // those fields, such as GroupName, become two readers.
        var result = await _dbContext.Database.GetDbConnection().QueryAsync<BaoCaoSoMuonTheoKieuBanDoc>("BaoCaoSoMuonTheoKieuBanDoc", param: parameters, commandType: CommandType.StoredProcedure);
        // Paging is applied to readers after the flat procedure rows are grouped. With PageSize 20,
        // page 2 takes readers 21–40, each with all of their loans, and total counts readers.
        var skip = (queryModel.CurrentPage.Value - 1) * queryModel.PageSize.Value;
        // Each group becomes one reader with all of that reader's loans as LineItems.
        var content = result.ToList().GroupBy(x => new 
        {
            x.SoThe,
            x.UserId,
            x.UserName,
            x.Gender,
            x.Birthdate,
            x.GroupId,
            x.GroupName
        }).Select(x => new BaoCaoSoMuonTheoKieuBanDocResponseModel()
        {
            SoThe = x.Key.SoThe,
            UserId = x.Key.UserId,
            UserName = x.Key.UserName,
            Gender = x.Key.Gender,
            Birthdate = x.Key.Birthdate,
            GroupId = x.Key.GroupId,
            GroupName = x.Key.GroupName,
            LineItems = x.Select(c => new SachTrongSoMuon
            {
                ItemId =  c.ItemId,
                ItemName = c.ItemName,
                AuthorName = c.AuthorName,
                BorrowDate = c.BorrowDate,
                PaymentTerm = c.PaymentTerm,
            })
        }).ToList();
        var total = content.Count();

        // With CurrentPage 0 or less, skip is zero or negative, and Skip then returns from the
        // first reader.
        return new Pagination<BaoCaoSoMuonTheoKieuBanDocResponseModel>(content.Skip(skip).Take(queryModel.PageSize.Value), total, queryModel.CurrentPage.Value, queryModel.PageSize.Value);
    }

    /// <summary>
    /// Counts readers per day: rows on the same date become one model whose SoDocGia is the row
    /// count. For example, three rows at 09:00, 14:30 and 16:00 on one day give one row with
    /// SoDocGia 3. Only KyGiaoNhan and SoDocGia are set on the returned models.
    /// </summary>
    public async Task<IEnumerable<ThongKeSoLuongDocGiaCapTheResponseModel>> GetListThongKeSoLuongDocGiaCapThe(Guid applicationId, ThongKeSoLuongDocGiaCapTheQueryModel queryModel)
    {
        var parameter = new DynamicParameters();
        parameter.Add("FromDate", queryModel.FromDate);
        parameter.Add("ToDate", queryModel.ToDate);
        parameter.Add("DepartmentGroupId", queryModel.DepartmentGroupId);
        parameter.Add("ApplicationId", applicationId);
        var result = await _dbContext.Database.GetDbConnection()
            .QueryAsync<ThongKeSoLuongDocGiaCapTheResponseModel>("BctkTheBanDoc", param: parameter, commandType: CommandType.StoredProcedure);
        foreach (var item in result)
        {
            item.KyGiaoNhan = item.KyGiaoNhan.Date;
        }

        // Grouping by .Date ignores the time of day. Groups come out in the order in which each
        // date first appears in the procedure's rows.
        return result
            .GroupBy(r => r.KyGiaoNhan.Date)
            .Select(g => new ThongKeSoLuongDocGiaCapTheResponseModel
            {
                KyGiaoNhan = g.Key.Date,
                SoDocGia = g.Count()
            }).ToList();
    }

    /// <summary>
    /// Passes dates, department group, archive type and application to BctkTienCocPhat and returns
    /// its rows without change.
    /// </summary>
    public async Task<IEnumerable<ThongKeTienCocPhatResponseModel>> GetListThongKeTienCocPhat(Guid applicationId, ThongKeTienCocPhatQueryModel queryModel)
    {
        var parameter = new DynamicParameters();
        parameter.Add("FromDate", queryModel.FromDate);
        parameter.Add("ToDate", queryModel.ToDate);
        parameter.Add("DepartmentGroupId", queryModel.DepartmentGroupId);
        parameter.Add("ArchiveTypeId", queryModel.ArchiveTypeId);
        parameter.Add("ApplicationId", applicationId);
        var result = await _dbContext.Database.GetDbConnection()
            .QueryAsync<ThongKeTienCocPhatResponseModel>("BctkTienCocPhat", param: parameter, commandType: CommandType.StoredProcedure);
        return result;
    }

    /// <summary>
    /// Same pattern, adding the reader card type as a filter for BctkLoaiThe.
    /// </summary>
    public async Task<IEnumerable<ThongKeTheoLoaiTheResponseModel>> GetListThongKeTheoLoaiThe(Guid applicationId, ThongKeTheoLoaiTheQueryModel queryModel)
    {
        var parameter = new DynamicParameters();
        parameter.Add("FromDate", queryModel.FromDate);
        parameter.Add("ToDate", queryModel.ToDate);
        parameter.Add("ReaderCardTypeId", queryModel.ReaderCardTypeId);
        parameter.Add("DepartmentGroupId", queryModel.DepartmentGroupId);
        parameter.Add("ApplicationId", applicationId);
        var result = await _dbContext.Database.GetDbConnection()
            .QueryAsync<ThongKeTheoLoaiTheResponseModel>("BctkLoaiThe", param: parameter, commandType: CommandType.StoredProcedure);
        return result;
    }

    /// <summary>
    /// Takes only the application id and returns the rows of BctkBanDocKhongLuuThong unchanged.
    /// </summary>
    public async Task<IEnumerable<ThongKeBanDocKhongLuuThongResponseModel>> GetListThongKeBanDocKhongLuuThong(Guid applicationId)
    {
        var parameter = new DynamicParameters();
        parameter.Add("ApplicationId", applicationId);
        var result = await _dbContext.Database.GetDbConnection()
            .QueryAsync<ThongKeBanDocKhongLuuThongResponseModel>("BctkBanDocKhongLuuThong", param: parameter, commandType: CommandType.StoredProcedure);
        return result;
    }

    /// <summary>
    /// Takes only the application id and returns the rows of BctkGhiMuon unchanged.
    /// </summary>
    public async Task<IEnumerable<ThongKeGhiMuonResponseModel>> GetListThongKeGhiMuon(Guid applicationId)
    {
        var parameter = new DynamicParameters();
        parameter.Add("ApplicationId", applicationId);
        var result = await _dbContext.Database.GetDbConnection()
            .QueryAsync<ThongKeGhiMuonResponseModel>("BctkGhiMuon", param: parameter, commandType: CommandType.StoredProcedure);
        return result;
    }

    /// <summary>
    /// Sends dates, category type and department group. GetListThongKeSuDungTaiLieu sends the same
    /// five parameters to a different procedure.
    /// </summary>
    public async Task<IEnumerable<ThongKeTinhHinhPhucVuResponseModel>> GetListThongKeTinhHinhPhucVu(Guid applicationId, ThongKeTinhHinhPhucVuQueryModel queryModel)
    {
        var parameter = new DynamicParameters();
        parameter.Add("ApplicationId", applicationId);
        parameter.Add("FromDate", queryModel.FromDate);
        parameter.Add("ToDate", queryModel.ToDate);
        parameter.Add("CategoryTypeId", queryModel.CategoryTypeId);
        parameter.Add("DepartmentGroupId", queryModel.DepartmentGroupId);
        var result = await _dbContext.Database.GetDbConnection()
            .QueryAsync<ThongKeTinhHinhPhucVuResponseModel>("BctkTinhHinhPhucVu", param: parameter, commandType: CommandType.StoredProcedure);
        return result;
    }

    public async Task<IEnumerable<ThongKeSuDungTaiLieuResponseModel>> GetListThongKeSuDungTaiLieu(Guid applicationId, ThongKeSuDungTaiLieuQueryModel queryModel)
    {
        var parameter = new DynamicParameters();
        parameter.Add("ApplicationId", applicationId);
        parameter.Add("FromDate", queryModel.FromDate);
        parameter.Add("ToDate", queryModel.ToDate);
        parameter.Add("CategoryTypeId", queryModel.CategoryTypeId);
        parameter.Add("DepartmentGroupId", queryModel.DepartmentGroupId);
        var result = await _dbContext.Database.GetDbConnection()
            .QueryAsync<ThongKeSuDungTaiLieuResponseModel>("BctkSuDungTaiLieu", param: parameter, commandType: CommandType.StoredProcedure);
        return result;
    }

    public async Task<IEnumerable<ThongKeTaiLieuResponseModel>> GetListThongKeTaiLieu(Guid applicationId,
        ThongKeTaiLieuQueryModel queryModel)
    {
        // The request returns only aggregation buckets. The JSON string from the node extend
        // service is deserialized here, and each bucket becomes one row.
        var query = BuildTaiLieuSearchRequest(queryModel);
        var result = await _extendNodeService.GetESQueryResult(applicationId, query);
        // The response model must expose an archiveTypeName_count member under aggregations that
        // matches the aggregation name set in the builder. Renaming one requires renaming the
        // other.
        var data = JsonConvert.DeserializeObject<ThongKeTaiLieuESResponseModel>(result);

        // Fetched once before the loop and then scanned linearly for each bucket.
        var archiveTypes = await _baseCategoryService.ListAllAsync(applicationId, ArchiveType);

        var models = new List<ThongKeTaiLieuResponseModel>();
        foreach (var item in data?.aggregations?.archiveTypeName_count?.buckets)
        {
            // Each bucket key is parsed as a Guid, and a non-Guid key throws FormatException. It
            // is then matched to an archive type Id. With no match, the name is null but the count
            // is kept.
            var model = new ThongKeTaiLieuResponseModel
            {
                LoaiHinhTaiLieu = archiveTypes.FirstOrDefault(x => x.Id.Equals(Guid.Parse(item.key)))?.Name,
                SoLuongTaiLieu = item.doc_count
            };
            models.Add(model);
        }
        await Task.Delay(0);
        return models;
    }

    /// <summary>
    /// Builds a search that returns no hits (Size 0), only a terms aggregation per archive type id,
    /// capped at 1000 buckets. Documents must be records, and may be filtered by archive type and
    /// creation date.
    /// </summary>
    private SearchRequest BuildTaiLieuSearchRequest(ThongKeTaiLieuQueryModel query)
    {
        QueryContainer searchQuery = null;
        var terms = new List<QueryContainer>();

        terms.Add(new TermQuery { Field = new Field("objectType.keyword"), Value = FilenetRecordType });
        
        if (query.ArchiveTypeId != null)
        {
            terms.Add(new TermQuery { Field = new Field("metadata.ArchiveTypeId.keyword"), Value = query.ArchiveTypeId }
            );
        }

        // A range is added if either bound is set. A missing bound leaves that side open, and set
        // bounds are inclusive, so FromDate alone matches everything created on or after it.
        if (query.FromDate != null || query.ToDate != null)
        {
            var dateRangeQuery = new DateRangeQuery
            {
                Field = "additionProperties.CreatedOnDate"
            };
            if (query.FromDate != null)
            {
                dateRangeQuery.GreaterThanOrEqualTo = query.FromDate.Value;
            }
            if (query.ToDate != null)
            {
                dateRangeQuery.LessThanOrEqualTo = query.ToDate.Value;
            }
            terms.Add(dateRangeQuery);
        }

        var aggregationArchiveTypes = new Dictionary<string, IAggregationContainer>();
        var archiveTypeAggregation = new TermsAggregation("archiveTypeName_count")
        {
            Field = "additionProperties.ArchiveTypeId.keyword",
            Size = 1000
        };

        // Combining with the initial null container leaves just this bool query, so every entry in
        // terms must match.
        searchQuery &= new BoolQuery { Must = terms };

        aggregationArchiveTypes.Add("archiveTypeName_count", new AggregationContainer { Terms = archiveTypeAggregation });

        return new SearchRequest<SearchDocumentResponseModel>()
        {
            Query = searchQuery,
            Aggregations = aggregationArchiveTypes,
            From = 0,
            Size = 0
        };
    }

    /// <summary>
    /// Counts variant documents per value of the 852b metadata field. Each bucket key is returned
    /// as KhoTaiLieu with no name lookup.
    /// </summary>
    public async Task<IEnumerable<DKCBTheoKhoResponseModel>> GetListThongKeDBCKTheoKho(Guid applicationId,
        DKCBTheoKhoQueryModel queryModel)
    {
        var query = BuildDCKBTheoKhoSearchRequest(queryModel);
        var result = await _extendNodeService.GetESQueryResult(applicationId, query);
        var data = JsonConvert.DeserializeObject<DKCBTheoKhoESResponseModel>(result);

        var models = new List<DKCBTheoKhoResponseModel>();
        foreach (var item in data?.aggregations?.baseOrganization_count?.buckets)
        {
            var model = new DKCBTheoKhoResponseModel()
            {
                KhoTaiLieu = item.key,
                SoLuongTaiLieu = item.doc_count
            };
            models.Add(model);
        }
        await Task.Delay(0);
        return models;
    }

    /// <summary>
    /// Same shape as the record builder, but it filters variant documents, sends BaseOrganizationId
    /// as a term on metadata.952b.keyword and aggregates on metadata.852b.keyword.
    /// </summary>
    private SearchRequest BuildDCKBTheoKhoSearchRequest(DKCBTheoKhoQueryModel query)
    {
        QueryContainer searchQuery = null;
        var terms = new List<QueryContainer>();

        terms.Add(new TermQuery { Field = new Field("objectType.keyword"), Value = VariantType });
        
        if (query.BaseOrganizationId != null)
        {
            terms.Add(new TermQuery { Field = new Field("metadata.952b.keyword"), Value = query.BaseOrganizationId }
            );
        }

        if (query.FromDate != null || query.ToDate != null)
        {
            var dateRangeQuery = new DateRangeQuery
            {
                Field = "additionProperties.CreatedOnDate"
            };
            if (query.FromDate != null)
            {
                dateRangeQuery.GreaterThanOrEqualTo = query.FromDate.Value;
            }
            if (query.ToDate != null)
            {
                dateRangeQuery.LessThanOrEqualTo = query.ToDate.Value;
            }
            terms.Add(dateRangeQuery);
        }

        var aggregationBaseOrganizations = new Dictionary<string, IAggregationContainer>();
        var baseOrganizationAggregation = new TermsAggregation("baseOrganization_count")
        {
            Field = "metadata.852b.keyword",
            Size = 1000
        };

        searchQuery &= new BoolQuery { Must = terms };

        aggregationBaseOrganizations.Add("baseOrganization_count", new AggregationContainer { Terms = baseOrganizationAggregation });

        return new SearchRequest<SearchDocumentResponseModel>()
        {
            Query = searchQuery,
            Aggregations = aggregationBaseOrganizations,
            From = 0,
            Size = 0
        };
    }

    /// <summary>
    /// Counts variant documents per 952y value and names each bucket from the archive type list, in
    /// the same way as GetListThongKeTaiLieu.
    /// </summary>
    public async Task<IEnumerable<DKCBDanhMucSoResponseModel>> GetListThongKeDBCKDanhMucSo(Guid applicationId,
        DKCBDanhMucSoQueryModel queryModel)
    {
        var query = BuildDCKBDanhMucSoSearchRequest(queryModel);
        var result = await _extendNodeService.GetESQueryResult(applicationId, query);
        var data = JsonConvert.DeserializeObject<DKCBDanhMucSoESResponseModel>(result);

        var archiveTypes = await _baseCategoryService.ListAllAsync(applicationId, ArchiveType);

        var models = new List<DKCBDanhMucSoResponseModel>();
        foreach (var item in data?.aggregations?.archiveType_count?.buckets)
        {
            var model = new DKCBDanhMucSoResponseModel()
            {
                LoaiTaiLieu = archiveTypes.FirstOrDefault(x => x.Id.Equals(Guid.Parse(item.key)))?.Name,
                SoLuongTaiLieu = item.doc_count
            };
            models.Add(model);
        }
        await Task.Delay(0);
        return models;
    }

    /// <summary>
    /// The optional archive type filter and the aggregation use the same field. With ArchiveTypeId
    /// set, the result therefore has at most one bucket.
    /// </summary>
    private SearchRequest BuildDCKBDanhMucSoSearchRequest(DKCBDanhMucSoQueryModel query)
    {
        QueryContainer searchQuery = null;
        var terms = new List<QueryContainer>();

        terms.Add(new TermQuery { Field = new Field("objectType.keyword"), Value = VariantType });
        
        if (query.ArchiveTypeId != null)
        {
            terms.Add(new TermQuery { Field = new Field("metadata.952y.keyword"), Value = query.ArchiveTypeId }
            );
        }

        if (query.FromDate != null || query.ToDate != null)
        {
            var dateRangeQuery = new DateRangeQuery
            {
                Field = "additionProperties.CreatedOnDate"
            };
            if (query.FromDate != null)
            {
                dateRangeQuery.GreaterThanOrEqualTo = query.FromDate.Value;
            }
            if (query.ToDate != null)
            {
                dateRangeQuery.LessThanOrEqualTo = query.ToDate.Value;
            }
            terms.Add(dateRangeQuery);
        }

        var aggregationArchiveTypes = new Dictionary<string, IAggregationContainer>();
        var archiveTypeAggregation = new TermsAggregation("archiveType_count")
        {
            Field = "metadata.952y.keyword",
            Size = 1000
        };

        searchQuery &= new BoolQuery { Must = terms };

        aggregationArchiveTypes.Add("archiveType_count", new AggregationContainer { Terms = archiveTypeAggregation });

        return new SearchRequest<SearchDocumentResponseModel>()
        {
            Query = searchQuery,
            Aggregations = aggregationArchiveTypes,
            From = 0,
            Size = 0
        };
    }

    /// <summary>
    /// Loads every row from BctkTaiLieuKhongLuuThong and pages in memory. With PageSize 20 and
    /// CurrentPage 3, rows 41 to 60 are returned, and total is the full row count.
    /// </summary>
    public async Task<Pagination<ThongKeTaiLieuKhongLuuThongResponseModel>> GetListThongKeTaiLieuKhongLuuThong(
        Guid applicationId, ThongKeTaiLieuKhongLuuThongQueryModel queryModel)
    {
        queryModel.CurrentPage ??= 1;
        queryModel.PageSize ??= 20;
        var parameter = new DynamicParameters();
        parameter.Add("ApplicationId", applicationId);
        var result = await _dbContext.Database.GetDbConnection()
            .QueryAsync<ThongKeTaiLieuKhongLuuThongResponseModel>("BctkTaiLieuKhongLuuThong", param: parameter, commandType: CommandType.StoredProcedure);
        var total = result.Count();
        var skip = (queryModel.CurrentPage.Value - 1) * queryModel.PageSize.Value;
        var content = result.Skip(skip).Take(queryModel.PageSize.Value).ToList();
        return new Pagination<ThongKeTaiLieuKhongLuuThongResponseModel>(content, total, queryModel.CurrentPage.Value, queryModel.PageSize.Value);
    }

    /// <summary>
    /// Counts borrow line items per item. It fetches one large page from the order line item
    /// service, groups by ItemId, ranks by count and then applies the caller's paging to the ranked
    /// rows.
    /// </summary>
    public async Task<Pagination<ThongKeLuotMuonTaiLieuResponseModel>> 
        GetListThongKeLuotMuonTaiLieu(Guid applicationId, OrderLineItemQueryModel queryModel)
    {
        var responses = new List<ThongKeLuotMuonTaiLieuResponseModel>();
        var page = 1;
        // A single request of up to 9999 line items is made, so borrow counts cover only those
        // line items.
        var pageSize = 9999;

        // Filter requiring Type to equal "borrow", joined with AND to each of the caller's
        // metadata queries.
        var newFilter = new MetadataFilterObject
        {
            LinkCombineOperators = "AND",
            FieldName = "Type",
            Compare = new List<CompareModel>
            {
                new CompareModel
                {
                    FieldValues = "borrow",
                    FieldOperator = "EQ",
                    DataType = "TEXT",
                }
            }
        };

        // This adds the filter to the caller's own query objects, so calling again with the same
        // model adds a second copy. A null MetaDataQueries throws here.
        foreach (var query in queryModel.MetaDataQueries)
        {
            query.Filters.Add(newFilter);
        }

        // A new query model is sent so that the service receives page 1 and the large page size
        // instead of the caller's paging.
        var result = await _orderLineItemService.GetAllAsync(
            applicationId,
            new OrderLineItemQueryModel
            {
                CurrentPage = page,
                PageSize = pageSize,
                MetaDataQueries = queryModel.MetaDataQueries,
                ListTextSearch = queryModel.ListTextSearch,
                OrigLineItemId = Guid.Empty,
            }
         );
        // Most-borrowed items come first. Items with equal counts keep the order in which they
        // were first seen, because OrderByDescending is stable.
        foreach (var item in result.Content.GroupBy(x => x.ItemId).OrderByDescending(x => x.Count()))
        {
            // Title and classification come from the first line item in the group. For example,
            // ItemName "A" and CustomerName "B" give "A - B", and the values for 082a and 082b are
            // joined with " / ".
            var firstLineItem = item.FirstOrDefault();
            try
            {
                var response = new ThongKeLuotMuonTaiLieuResponseModel
                {
                    Dkcb = firstLineItem.ItemId,
                    Title = firstLineItem.ItemName + " - " + firstLineItem.CustomerName,
                    Classify = firstLineItem.MetadataContentObjs.GetMetadataValue("082a") + " / " + firstLineItem.MetadataContentObjs.GetMetadataValue("082b"),
                    BorrowNumber = item.Count(),
                };
                responses.Add(response);
            }
            catch(Exception ex)
            {
                // Any failure is rethrown as a plain Exception with the same message, keeping the
                // original as InnerException.
                throw new Exception(ex.Message, ex);
            }
        }

        var total = responses.Count();
        // Unlike the other paged methods, this one sets no defaults, so CurrentPage and PageSize
        // must be present. Reading .Value on a null throws InvalidOperationException.
        var skip = ((queryModel.CurrentPage.Value - 1) * queryModel.PageSize.Value);

        responses = responses.Skip(skip).Take(queryModel.PageSize.Value).ToList();
        return new Pagination<ThongKeLuotMuonTaiLieuResponseModel>(
            responses,
            total,
            queryModel.CurrentPage.Value,
            queryModel.PageSize.Value
        );
    }
}
