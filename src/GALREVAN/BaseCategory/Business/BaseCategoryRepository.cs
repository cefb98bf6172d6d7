/*
 * Reads one application's category entries of one type from the BaseCategories table without
 * change tracking. The returned entities are detached, so edits to them are not saved by this
 * context.
 */
using GALREVAN.BaseService.Entities;
using GALREVAN.SLibrary.DB;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.BaseCategory.Business
{
    /// <summary>
    /// Category entries from the BaseCategories table, in list order.
    /// </summary>
    public class BaseCategoryRepository : IBaseCategoryRepository
    {
        private readonly SLibraryDbContext _context;

        public BaseCategoryRepository(SLibraryDbContext context)
        {
            _context = context;
        }

        public async Task<IEnumerable<BaseCategoryEntity>> ListAllAsync(Guid applicationId, string type)
        {
            // Sorted by Order, then by Name to break ties. An unknown type gives an empty list.
            return await _context.BaseCategories.AsNoTracking()
                .Where(x => x.ApplicationId == applicationId && x.Type == type)
                .OrderBy(x => x.Order).ThenBy(x => x.Name)
                .ToListAsync();
        }

        public async Task<BaseCategoryEntity> FindByNameAsync(Guid applicationId, string type, string name)
        {
            // Exact name match with no ordering applied. If several entries share the name, any
            // one of them may be returned.
            return await _context.BaseCategories.AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Type == type && x.Name == name);
        }
    }
}
