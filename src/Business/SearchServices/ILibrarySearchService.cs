using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.Common;

namespace GALREVAN.SLibrary.Business.SearchServices
{
    /// <summary>
    /// Searches the library's nodes in the search index and returns them as nodes.
    /// </summary>
    public interface ILibrarySearchService
    {
        Task<Pagination<NodeFullResponseModel>> FilterAsync(Guid applicationId, FileSearchQueryModel queryModel, bool includeFile);
    }
}
