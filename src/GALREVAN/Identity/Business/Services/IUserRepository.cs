using GALREVAN.Identity.DB.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.Identity.Business.Services
{
    /// <summary>
    /// Reads user accounts as stored.
    /// </summary>
    public interface IUserRepository
    {
        Task<IEnumerable<IdmUser>> ListAllAsync(Guid applicationId);
    }
}
