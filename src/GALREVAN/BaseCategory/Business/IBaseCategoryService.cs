using GALREVAN.BaseCategories.Models;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.BaseCategory.Business
{
    /// <summary>
    /// Reads and updates category lists.
    /// </summary>
    public interface IBaseCategoryService
    {
        Task<IEnumerable<BaseCategoryEntity>> ListAllAsync(Guid applicationId, string type);

        /// <summary>
        /// The entry of the list whose code is the alias, or null.
        /// </summary>
        Task<BaseCategoryEntity> FindByAliasAsync(Guid applicationId, string type, string alias);

        Task<Pagination<BaseCategoryEntity>> GetAllAsync(Guid applicationId, string type, BaseCategoryQueryModel queryModel);

        /// <summary>
        /// Updates the entries of the list with the same code and adds the others.
        /// </summary>
        Task UpdateAsync(Guid applicationId, string type, List<BaseCategoryEntity> categories, Guid userId);
    }
}
