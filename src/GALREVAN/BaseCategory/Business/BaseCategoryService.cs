/*
 * Reads, searches, pages and upserts one application's category entries of one type in the
 * BaseCategories table. Reads go through OfType, which filters by application and type, sorts by
 * Order then Name, and turns off tracking. UpdateAsync instead loads tracked entities, so its
 * edits are written by a single SaveChangesAsync.
 */
using GALREVAN.BaseCategories.Models;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Common;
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
    public class BaseCategoryService : IBaseCategoryService
    {
        private readonly SLibraryDbContext _context;

        public BaseCategoryService(SLibraryDbContext context)
        {
            _context = context;
        }

        public async Task<IEnumerable<BaseCategoryEntity>> ListAllAsync(Guid applicationId, string type)
        {
            return await OfType(applicationId, type).ToListAsync();
        }

        public async Task<BaseCategoryEntity> FindByAliasAsync(Guid applicationId, string type, string alias)
        {
            // The alias is matched exactly against Code. Because OfType sorts first, the entry
            // with the lowest Order wins when codes repeat.
            return await OfType(applicationId, type).FirstOrDefaultAsync(x => x.Code == alias);
        }

        public async Task<Pagination<BaseCategoryEntity>> GetAllAsync(Guid applicationId, string type, BaseCategoryQueryModel queryModel)
        {
            var query = OfType(applicationId, type);
            // A null query model or blank text skips the filter. The text is trimmed, so " abc "
            // searches for "abc" as a substring of code, name or display name.
            if (!string.IsNullOrWhiteSpace(queryModel?.FullTextSearch))
            {
                var text = queryModel.FullTextSearch.Trim();
                query = query.Where(x => x.Code.Contains(text) || x.Name.Contains(text) || x.DisplayName.Contains(text));
            }
            // When queryModel is null, both paging values passed on are null.
            return await DbPaging.PageAsync(query, queryModel?.CurrentPage, queryModel?.PageSize);
        }

        public async Task UpdateAsync(Guid applicationId, string type, List<BaseCategoryEntity> categories, Guid userId)
        {
            // Loaded with tracking, unlike OfType, so changes to existing entries are picked up by
            // the save below.
            var stored = await _context.BaseCategories
                .Where(x => x.ApplicationId == applicationId && x.Type == type)
                .ToListAsync();
            foreach (var category in categories)
            {
                // Matched by Code within this application and type. An incoming entry with an
                // unknown code is added.
                var existing = stored.FirstOrDefault(x => x.Code == category.Code);
                if (existing == null)
                {
                    // An empty Id gets a new Guid; an Id already set is kept.
                    category.Id = category.Id == Guid.Empty ? Guid.NewGuid() : category.Id;
                    category.ApplicationId = applicationId;
                    category.Type = type;
                    _context.BaseCategories.Add(category);
                    // Adding the new entry to stored means a later input with the same code
                    // updates it instead of being added again. For example, two inputs with code
                    // "A" give one row holding the second one's values.
                    stored.Add(category);
                }
                else
                {
                    // Only these four fields are copied, so a stored entry keeps its Id, Code,
                    // ApplicationId and Type. Stored entries missing from the input are left
                    // unchanged, not removed.
                    existing.Name = category.Name;
                    existing.DisplayName = category.DisplayName;
                    existing.Order = category.Order;
                    existing.Status = category.Status;
                }
            }
            await _context.SaveChangesAsync();
        }

        private IQueryable<BaseCategoryEntity> OfType(Guid applicationId, string type)
        {
            return _context.BaseCategories.AsNoTracking()
                .Where(x => x.ApplicationId == applicationId && x.Type == type)
                .OrderBy(x => x.Order).ThenBy(x => x.Name);
        }
    }
}
