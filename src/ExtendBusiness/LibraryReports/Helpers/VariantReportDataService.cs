/*
 * Streams the variants found by a library search, each paired with its parent item node. Each
 * batch of IDs is loaded, mapped in search order, and its new parent IDs are fetched in one bulk
 * call. The parent IDs already requested and the parents kept both carry across batches, so each
 * parent is requested at most once. A variant is dropped if its parent is absent or is not a live
 * "filenet-record" node, or if the parent's archive type does not match.
 */
using System.Runtime.CompilerServices;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.SLibrary.Business.Node.Variant;
using GALREVAN.SLibrary.Business.Node.Variant.Models;
using GALREVAN.SLibrary.Business.SearchServices;
using GALREVAN.SLibrary.Common.SearchServices.QueryModels;

namespace GALREVAN.SLibrary.ExtendBusiness.LibraryReports.Helpers
{
    public class VariantReportDataService : IVariantReportDataService
    {
        private readonly INodeService _nodeService;
        private readonly ILibrarySearchService _searchService;

        public VariantReportDataService(INodeService nodeService, ILibrarySearchService searchService)
        {
            _nodeService = nodeService;
            _searchService = searchService;
        }

        public async IAsyncEnumerable<(VariantResponseModel variant, NodeEntity itemNode)> ReadAsync(
            Guid applicationId,
            QueryFilter filters,
            Guid? archiveTypeId = null)
        {
            // A parent ID stays here even when its node is filtered out, so it is never requested
            // again.
            var loadedParentIds = new HashSet<Guid>();
            var itemsById = new Dictionary<Guid, NodeEntity>();

            await foreach (var ids in _searchService.ReadVariantReportIdsAsync(applicationId, filters))
            {
                // Load the actual matched nodes by their exact IDs (not directly returned by the search).
                var matchedNodes = await _nodeService.ListByIdsAsync(applicationId, ids);
                var nodesById = matchedNodes.ToDictionary(node => node.Id);
                // Iterating ids keeps search order; IDs with no loaded node are skipped.
                var firstWindowVariants = ids
                    .Where(nodesById.ContainsKey)
                    .Select(id => VariantService.MapToResponse(nodesById[id]))
                    .ToList();

                // Preload parent item nodes in bulk.
                var unloadedParentIds = firstWindowVariants
                    .Where(variant => variant.ParentId.HasValue)
                    .Select(variant => variant.ParentId!.Value)
                    .Distinct()
                    .Where(loadedParentIds.Add)
                    .ToList();

                // HashSet.Add returns false for IDs already seen, so parents A, A, B with A loaded
                // earlier leave just B.
                if (unloadedParentIds.Count > 0)
                {
                    var firstWindowParents = await _nodeService.ListByIdsAsync(applicationId, unloadedParentIds);
                    foreach (var itemNode in firstWindowParents.Where(node =>
                        string.Equals(node.Type, "filenet-record", StringComparison.OrdinalIgnoreCase) &&
                        !node.IsDeleted))
                        itemsById[itemNode.Id] = itemNode;
                }

                foreach (var variant in firstWindowVariants)
                {
                    // A parent rejected in an earlier batch is missing from itemsById, so its
                    // variants are skipped here too.
                    if (variant.ParentId == null ||
                        !itemsById.TryGetValue(variant.ParentId.Value, out var itemNode))
                        continue;

                    // Pair against item archive type, not resource type.
                    if (archiveTypeId.HasValue &&
                        itemNode.RelatedArchiveTypeId != archiveTypeId.Value)
                        continue;

                    // Pairs are yielded per batch, before later search batches are read.
                    yield return (variant, itemNode);
                }
            }
        }
    }
}
