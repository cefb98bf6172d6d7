using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.FileManagementService.Business
{
    /// <summary>
    /// Reads and saves nodes.
    /// </summary>
    public interface INodeService
    {
        Task<Pagination<NodeEntity>> GetAllAsync(Guid applicationId, NodeQueryModel queryModel);

        /// <summary>
        /// Every node matching the query, without paging.
        /// </summary>
        Task<IEnumerable<NodeEntity>> ListAllAsync(Guid applicationId, NodeQueryModel queryModel);

        Task<NodeFullResponseModel> FindAsync(Guid applicationId, Guid id);

        /// <summary>
        /// The node of this type with this id, or null.
        /// </summary>
        Task<NodeFullResponseModel> FindAsync(Guid applicationId, string type, Guid id, RequestUser actor);

        Task<NodeEntity> FindByCodeAsync(Guid applicationId, string code);

        /// <summary>
        /// Adds the nodes, or replaces those whose id is stored already.
        /// </summary>
        Task SaveAsync(Guid applicationId, IEnumerable<NodeEntity> nodes, bool publishEvent, RequestUser actor);

        Task SaveAsync(Guid applicationId, List<NodeEntity> nodes, RequestUser actor);
    }
}
