/*
 * Lists every user account of one application straight from the database context, sorted by user
 * name, with no further filtering and no paging.
 */
using GALREVAN.Identity.DB.Entities;
using GALREVAN.SLibrary.DB;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.Identity.Business.Services
{
    /// <summary>
    /// User accounts from the IdmUsers table.
    /// </summary>
    public class UserRepository : IUserRepository
    {
        private readonly SLibraryDbContext _context;

        public UserRepository(SLibraryDbContext context)
        {
            _context = context;
        }

        public async Task<IEnumerable<IdmUser>> ListAllAsync(Guid applicationId)
        {
            // AsNoTracking returns detached entities, so changes callers make to them are not
            // saved through this context.
            return await _context.IdmUsers.AsNoTracking()
                .Where(x => x.ApplicationId == applicationId)
                .OrderBy(x => x.UserName)
                .ToListAsync();
        }
    }
}
