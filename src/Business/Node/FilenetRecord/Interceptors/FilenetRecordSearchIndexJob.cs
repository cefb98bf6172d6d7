using GALREVAN.FileManagementService.Entities;
using GALREVAN.Framework.ElasticSearch;
using GALREVAN.SearchService.Entities;
using GALREVAN.SLibrary.DB;
using Microsoft.EntityFrameworkCore;
using Nest;

namespace GALREVAN.SLibrary.Business.Node.FilenetRecord.Interceptors
{
    /// <summary>
    /// Background job that puts a saved node into the search index.
    /// </summary>
    public class FilenetRecordSearchIndexJob
    {
        private readonly SLibraryDbContext _context;
        private readonly IElasticSearchSettingResolver _searchSettingResolver;

        public FilenetRecordSearchIndexJob(SLibraryDbContext context, IElasticSearchSettingResolver searchSettingResolver)
        {
            _context = context;
            _searchSettingResolver = searchSettingResolver;
        }

        /// <summary>
        /// Indexes the stored node; a node that is no longer stored is left alone.
        /// </summary>
        public async Task IndexAsync(Guid applicationId, Guid nodeId)
        {
            var node = await _context.Nodes.AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == nodeId);
            if (node != null)
            {
                await IndexAsync(node);
            }
        }

        /// <summary>
        /// Puts the node into the index as a document under its id, replacing the one before, and
        /// refreshes the index so that the node is searchable at once.
        /// </summary>
        public async Task IndexAsync(NodeEntity node)
        {
            var setting = _searchSettingResolver.GetSetting(node.ApplicationId.ToString());
            var document = await BuildDocumentAsync(node);
            var response = await ElasticUtils.BuildClient(setting)
                .IndexAsync(document, x => x.Id(document.Id).Refresh(Elasticsearch.Net.Refresh.True));
            if (!response.IsValid)
            {
                throw new InvalidOperationException($"Node {node.Id} was not indexed: {response.DebugInformation}");
            }
        }

        /// <summary>
        /// metadata: every field of MetadataObj and MetadataContentObj (name to FieldValues), with
        /// tentacgiacanhan taken from 100a when absent; additionProperties: the node's own values,
        /// TacGia (100a) and the archive type (ArchiveTypeId) with its category's Code
        /// (loaitailieu) and Name (tenloaitailieu).
        /// </summary>
        private async Task<SearchDocumentResponseModel> BuildDocumentAsync(NodeEntity node)
        {
            var metadata = new Dictionary<string, object>();
            foreach (var field in (node.MetadataObj ?? new()).Concat(node.MetadataContentObj ?? new()).Where(x => !string.IsNullOrEmpty(x.FieldName)))
            {
                metadata[field.FieldName] = field.FieldValues;
            }
            var author = Value(metadata, "100a");
            metadata.TryAdd("tentacgiacanhan", author);

            var archiveTypeId = Value(metadata, "ArchiveTypeId");
            var archiveType = Guid.TryParse(archiveTypeId, out var id)
                ? await _context.BaseCategories.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == node.ApplicationId && x.Id == id)
                : null;

            return new SearchDocumentResponseModel
            {
                Id = node.Id.ToString(),
                ObjectType = node.Type,
                Title = node.Name,
                Metadata = metadata,
                AdditionProperties = new Dictionary<string, object>
                {
                    ["Code"] = node.Code,
                    ["Name"] = node.Name,
                    ["CreatedOnDate"] = node.CreatedOnDate,
                    ["ApplicationId"] = node.ApplicationId.ToString(),
                    ["ParentId"] = node.ParentId?.ToString(),
                    ["ArchiveTypeId"] = archiveTypeId,
                    ["TacGia"] = author,
                    ["loaitailieu"] = archiveType?.Code,
                    ["tenloaitailieu"] = archiveType?.Name
                }
            };
        }

        /// <summary>
        /// The text of a metadata value; null when it is missing or empty, so that no empty key is indexed.
        /// </summary>
        private static string Value(Dictionary<string, object> metadata, string fieldName)
        {
            return metadata.TryGetValue(fieldName, out var value) && !string.IsNullOrEmpty(value as string) ? (string)value : null;
        }
    }
}
