using GALREVAN.BaseService.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.BaseCategory.Business
{
    /// <summary>
    /// Reads category lists as stored.
    /// </summary>
    public interface IBaseCategoryRepository
    {
        Task<IEnumerable<BaseCategoryEntity>> ListAllAsync(Guid applicationId, string type);

        /// <summary>
        /// The entry of the list with this name, or null.
        /// </summary>
        Task<BaseCategoryEntity> FindByNameAsync(Guid applicationId, string type, string name);
    }
}
