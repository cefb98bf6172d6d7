/*
 * Reads user accounts of one application without change tracking. ListAsync adds a database filter
 * only for each criterion that is set, orders the users and caps their number. FindByUsernameAsync
 * returns the first account whose user name matches exactly.
 */
using GALREVAN.Identity.DB.Entities;
using GALREVAN.Identity.Models.UserModels;
using GALREVAN.SLibrary.DB;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.Identity.Business
{
    /// <summary>
    /// User accounts from the IdmUsers table, oldest first.
    /// </summary>
    public class UserService : IUserService
    {
        private readonly SLibraryDbContext _context;

        public UserService(SLibraryDbContext context)
        {
            _context = context;
        }

        public async Task<IEnumerable<IdmUser>> ListAsync(Guid applicationId, UserQueryModel queryModel)
        {
            var query = _context.IdmUsers.AsNoTracking().Where(x => x.ApplicationId == applicationId);
            // A null or empty type list means no type filter; otherwise the user's Type must be
            // one of the listed values.
            if (queryModel.UserTypes != null && queryModel.UserTypes.Any())
            {
                var types = queryModel.UserTypes;
                query = query.Where(x => types.Contains(x.Type));
            }
            if (queryModel.CreatedOnDateFrom.HasValue)
            {
                query = query.Where(x => x.CreatedOnDate >= queryModel.CreatedOnDateFrom);
            }
            if (queryModel.CreatedOnDateTo.HasValue)
            {
                // The upper date goes through DbDates.UpperBound, and the result is compared
                // inclusively with <=.
                var to = DbDates.UpperBound(queryModel.CreatedOnDateTo);
                query = query.Where(x => x.CreatedOnDate <= to);
            }
            query = query.OrderBy(x => x.CreatedOnDate).ThenBy(x => x.UserName);
            // Only Take is applied, with no Skip, so the result is always the first PageSize users
            // in this order; a PageSize of zero or less returns them all.
            if (queryModel.PageSize > 0)
            {
                query = query.Take(queryModel.PageSize);
            }
            return await query.ToListAsync();
        }

        public async Task<IdmUser> FindByUsernameAsync(Guid applicationId, string userName)
        {
            return await _context.IdmUsers.AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.UserName == userName);
        }
    }
}
