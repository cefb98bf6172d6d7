/*
 * Reads and saves an application's partners in the ResPartners table. The finders match by code,
 * optionally also by kind. GetAllAsync filters by kind and a set of codes, then pages the result
 * in code order. SaveAsync upserts by Id, copying incoming values onto stored rows and adding the
 * rest in one SaveChangesAsync; the single-partner overload wraps the list version.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.ResContacts.Models;
using GALREVAN.SLibrary.DB;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.BaseContact.Business.ResPartners
{
    /// <summary>
    /// Partners from the ResPartners table, by code.
    /// </summary>
    public class ResPartnerService : IResPartnerService
    {
        private readonly SLibraryDbContext _context;

        public ResPartnerService(SLibraryDbContext context)
        {
            _context = context;
        }

        public async Task<ResPartnerEntity> FindByCodeAsync(Guid applicationId, string code)
        {
            // No type filter and no ordering. If several kinds share this code, any one of them
            // may be returned; the three-argument overload narrows by Type.
            return await _context.ResPartners.AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Code == code);
        }

        public async Task<ResPartnerEntity> FindByCodeAsync(Guid applicationId, string type, string code)
        {
            return await _context.ResPartners.AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Type == type && x.Code == code);
        }

        public async Task SaveAsync(Guid applicationId, List<ResPartnerEntity> partners, RequestUser actor)
        {
            // Empty ids are dropped because they cannot match a stored row.
            var ids = partners.Select(x => x.Id).Where(x => x != Guid.Empty).ToList();
            // Lookup is by Id alone. A matched row then takes this applicationId through SetValues
            // below.
            var stored = await _context.ResPartners.Where(x => ids.Contains(x.Id)).ToListAsync();
            foreach (var partner in partners)
            {
                partner.ApplicationId = applicationId;
                // Set to the local time only when null, so a date given by the caller is kept.
                partner.CreatedOnDate ??= DateTime.Now;
                var existing = stored.FirstOrDefault(x => x.Id == partner.Id);
                if (existing != null)
                {
                    // Copies every scalar property of the incoming partner onto the tracked row,
                    // nulls included. The stored values are replaced, not merged.
                    _context.Entry(existing).CurrentValues.SetValues(partner);
                }
                else
                {
                    // A non-empty Id that was not found is kept, and the row is inserted with that
                    // Id.
                    if (partner.Id == Guid.Empty)
                    {
                        partner.Id = Guid.NewGuid();
                    }
                    _context.ResPartners.Add(partner);
                }
            }
            await _context.SaveChangesAsync();
        }

        public Task SaveAsync(Guid applicationId, ResPartnerEntity partner, RequestUser actor)
        {
            return SaveAsync(applicationId, new List<ResPartnerEntity> { partner }, actor);
        }

        public async Task<Pagination<ResPartnerEntity>> GetAllAsync(Guid applicationId, ResPartnerQueryModel queryModel)
        {
            var query = _context.ResPartners.AsNoTracking().Where(x => x.ApplicationId == applicationId);
            // queryModel must not be null here, unlike in the category GetAllAsync.
            if (!string.IsNullOrEmpty(queryModel.Type))
            {
                query = query.Where(x => x.Type == queryModel.Type);
            }
            // A null or empty Codes list means no code filter at all, not an empty result.
            if (queryModel.Codes != null && queryModel.Codes.Any())
            {
                var codes = queryModel.Codes;
                query = query.Where(x => codes.Contains(x.Code));
            }
            // Ordered by Code before paging, so page contents follow code order.
            return await DbPaging.PageAsync(query.OrderBy(x => x.Code), queryModel.CurrentPage, queryModel.PageSize);
        }
    }
}
