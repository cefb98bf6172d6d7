/*
 * Stores and reads monthly ETL library statistic rows through the EF Core context. Saving replaces
 * any stored row that has the same month and year, and reading filters by year and, when one is
 * given, by month.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.SLibrary.DB;
using GALREVAN.SLibrary.Entities;
using GALREVAN.SLibrary.Entities.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.Business
{
    public class EtlLibraryStatisticRepository : IEtlLibraryStatisticRepository
    {
        private readonly SLibraryDbContext _dataContext;
        public EtlLibraryStatisticRepository(SLibraryDbContext dataContext)
        {
            _dataContext = dataContext;
        }

        /// <summary>
        /// Each item is handled on its own: find the first stored row with the same Month and Year,
        /// remove it, add the item, then save. If the list holds two items for the same month and
        /// year, the second lookup finds the first item just saved and removes it, so the last one
        /// wins. The same list object is returned.
        /// </summary>
        public virtual async Task<List<EtlLibraryStatistic>> SaveAsync(Guid applicationId, List<EtlLibraryStatistic> listStatisticLibrary)
        {
            foreach (var item in listStatisticLibrary)
            {
                var entity = await _dataContext.EtlLibraryStatistics.FirstOrDefaultAsync(
                    x => x.Month == item.Month && x.Year == item.Year);
                if (entity != null)
                {
                    _dataContext.EtlLibraryStatistics.Remove(entity);
                }
                await _dataContext.EtlLibraryStatistics.AddAsync(item);
                await _dataContext.SaveChangesAsync();
            }

            return listStatisticLibrary;
        }

        public virtual async Task<IEnumerable<EtlLibraryStatistic>> GetAsync(Guid applicationId, ETLLibraryStatisticQueryModel model)
        {
            List<EtlLibraryStatistic> entities = null;
            // Month 0 means the whole year. For example, Month 3 returns only that year's March
            // rows, while Month 0 returns all twelve months of that year.
            if (model.Month != 0)
            {
                entities = await _dataContext.EtlLibraryStatistics
                    .Where(x => x.Month == model.Month && x.Year == model.Year).ToListAsync();
            }
            else
            {
                entities = await _dataContext.EtlLibraryStatistics
                    .Where(x => x.Year == model.Year).ToListAsync();
            }
            return entities;
        }

    }
}
