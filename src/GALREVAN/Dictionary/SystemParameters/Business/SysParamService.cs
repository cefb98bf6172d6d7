/*
 * Looks up one system parameter by application and key, read without change tracking so the
 * returned entity is not attached to the shared context.
 */
using GALREVAN.Dictionary.Entities;
using GALREVAN.SLibrary.DB;
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading.Tasks;

namespace GALREVAN.Dictionary.SystemParameters.Business
{
    /// <summary>
    /// System parameters from the SysParams table.
    /// </summary>
    public class SysParamService : ISysParamService
    {
        private readonly SLibraryDbContext _context;

        public SysParamService(SLibraryDbContext context)
        {
            _context = context;
        }

        public async Task<SysParam> FindByKeyAsync(Guid applicationId, string key)
        {
            // Returns null when no row matches; if several rows share the key, the result is
            // whichever the database yields first.
            return await _context.SysParams.AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Key == key);
        }
    }
}
