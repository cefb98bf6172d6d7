using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.SearchService.Entities;
using System;
using System.Threading.Tasks;

namespace GALREVAN.FileManagementService.Business.SearchServices
{
    /// <summary>
    /// Searches the file index (not built yet).
    /// </summary>
    public class FileSearchService : IFileSearchService
    {
        public Task<Pagination<SearchDocumentResponseModel>> FilterAsync(FileSearchQueryModel queryModel, RequestUser actor)
        {
            throw new NotImplementedException();
        }
    }
}
