using GALREVAN.FileManagementService.Entities.Enums;
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.ElasticSearch;
using GALREVAN.SearchService.Business;
using GALREVAN.SLibrary.DB;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.Model;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.SLibrary.Business.SearchServices
{
    /// <summary>
    /// Library node search over the search index: the index gives the page of ids, the nodes are
    /// then read from the database in that order.
    /// </summary>
    public class LibrarySearchService : ILibrarySearchService
    {
        private const string FilenetRecordType = "filenet-record";
        private readonly IElasticSearchSettingResolver _searchSettingResolver;
        private readonly SLibraryDbContext _context;

        public LibrarySearchService(IElasticSearchSettingResolver searchSettingResolver, SLibraryDbContext context)
        {
            _searchSettingResolver = searchSettingResolver;
            _context = context;
        }

        /// <summary>
        /// Records ("filenet-record") unless the query names another ObjectType; a query with
        /// ListIds keeps to those ids. Files are dropped from the page unless includeFile.
        /// </summary>
        public async Task<Pagination<NodeFullResponseModel>> FilterAsync(Guid applicationId, FileSearchQueryModel queryModel, bool includeFile)
        {
            var ids = (queryModel as NodeImportFilePhichModel)?.ListIds;
            var response = await SearchDocumentQuery.SearchAsync(
                _searchSettingResolver.GetSetting(applicationId.ToString()),
                SearchDocumentQuery.Filters(applicationId, string.IsNullOrEmpty(queryModel.ObjectType) ? FilenetRecordType : queryModel.ObjectType,
                    queryModel.ParentId, queryModel.TextSearch, ids),
                queryModel.CurrentPage, queryModel.PageSize);

            var nodeIds = response.Hits.Select(x => Guid.Parse(x.Id)).ToList();
            var nodes = await _context.Nodes.AsNoTracking()
                .Where(x => x.ApplicationId == applicationId && nodeIds.Contains(x.Id) && (includeFile || x.NodeTypeObj != NodeTypeEnum.File))
                .ToListAsync();
            var content = nodeIds.Select(id => nodes.FirstOrDefault(x => x.Id == id)).Where(x => x != null)
                .Select(NodeFullResponseModel.FromEntity).ToList();
            return new Pagination<NodeFullResponseModel>(content, (int)response.Total, queryModel.CurrentPage, queryModel.PageSize);
        }
    }
}
