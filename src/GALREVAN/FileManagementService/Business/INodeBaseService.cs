/*
 * Contract for reading the folders and files of one application, either singly by id or as a
 * filtered page.
 */
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using System;
using System.Threading.Tasks;

namespace GALREVAN.FileManagementService.Business
{
    /// <summary>
    /// Reads folders and files.
    /// </summary>
    public interface INodeBaseService
    {
        Task<NodeFullResponseModel> FindAsync(Guid applicationId, Guid id, RequestUser actor);

        /// <summary>
        /// Page number and size come from the query model.
        /// </summary>
        Task<Pagination<NodeFullResponseModel>> GetAllAsync(Guid applicationId, NodeQueryModel queryModel, RequestUser actor);
    }
}
