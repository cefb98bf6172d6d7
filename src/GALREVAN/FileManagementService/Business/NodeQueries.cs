/*
 * Builds the one filtered, ordered node query that NodeBaseService, NodeRepository and NodeService
 * all start from. Each filter is added only when its query field is set, so a query model with
 * nothing set selects every non-file node of the application.
 */
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Entities.Enums;
using GALREVAN.FileManagementService.Models;
using GALREVAN.SLibrary.DB;
using System;
using System.Linq;

namespace GALREVAN.FileManagementService.Business
{
    /// <summary>
    /// The node filter shared by the node services, oldest first.
    /// </summary>
    internal static class NodeQueries
    {
        public static IQueryable<NodeEntity> Filter(IQueryable<NodeEntity> query, Guid applicationId, NodeQueryModel queryModel)
        {
            query = query.Where(x => x.ApplicationId == applicationId);
            if (!string.IsNullOrEmpty(queryModel.Type))
            {
                query = query.Where(x => x.Type == queryModel.Type);
            }
            if (queryModel.Codes != null && queryModel.Codes.Any())
            {
                var codes = queryModel.Codes;
                query = query.Where(x => codes.Contains(x.Code));
            }
            if (queryModel.ParentId.HasValue)
            {
                query = query.Where(x => x.ParentId == queryModel.ParentId);
            }
            if (!queryModel.IncludeFile)
            {
                // With IncludeFile false, which is the default, file nodes are dropped.
                query = query.Where(x => x.NodeTypeObj != NodeTypeEnum.File);
            }
            if (queryModel.CreatedOnDateFrom.HasValue)
            {
                // A node with no CreatedOnDate never satisfies a date bound, so setting either
                // date filter drops such nodes.
                query = query.Where(x => x.CreatedOnDate >= queryModel.CreatedOnDateFrom);
            }
            if (queryModel.CreatedOnDateTo.HasValue)
            {
                var to = DbDates.UpperBound(queryModel.CreatedOnDateTo);
                query = query.Where(x => x.CreatedOnDate <= to);
            }
            // Code breaks ties between equal creation times, so nodes with distinct codes keep a
            // fixed order from page to page.
            return query.OrderBy(x => x.CreatedOnDate).ThenBy(x => x.Code);
        }
    }
}
