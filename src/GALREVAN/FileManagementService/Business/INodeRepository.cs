using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.FileManagementService.Business
{
    /// <summary>
    /// Reads nodes as stored.
    /// </summary>
    public interface INodeRepository
    {
        /// <summary>
        /// Every node matching the query, without paging.
        /// </summary>
        Task<IEnumerable<NodeEntity>> ListAllAsync(Guid applicationId, NodeQueryModel queryModel);
    }
}
