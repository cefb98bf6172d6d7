using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.Common;

namespace GALREVAN.SLibrary.Business.SearchServices
{
    /// <summary>
    /// Library node search over the search index.
    /// </summary>
    public class LibrarySearchService : ILibrarySearchService
    {
        public LibrarySearchService()
        {
        }

        public Task<Pagination<NodeFullResponseModel>> FilterAsync(Guid applicationId, FileSearchQueryModel queryModel, bool includeFile)
        {
            throw new NotImplementedException();
        }
    }
}
