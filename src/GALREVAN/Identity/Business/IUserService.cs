using GALREVAN.Identity.DB.Entities;
using GALREVAN.Identity.Models.UserModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.Identity.Business
{
    /// <summary>
    /// Reads user accounts.
    /// </summary>
    public interface IUserService
    {
        Task<IEnumerable<IdmUser>> ListAsync(Guid applicationId, UserQueryModel queryModel);

        /// <summary>
        /// The user with this user name, or null.
        /// </summary>
        Task<IdmUser> FindByUsernameAsync(Guid applicationId, string userName);
    }
}
