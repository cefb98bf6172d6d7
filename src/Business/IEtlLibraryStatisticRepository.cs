/*
 * Storage contract for monthly library statistics: SaveAsync persists a batch for an application
 * and returns a list, and GetAsync fetches the stored records that match a query model.
 */
using System.Collections.Generic;
using System;
using GALREVAN.SLibrary.Entities.Model;
using System.Threading.Tasks;
using GALREVAN.Framework.DB;
using GALREVAN.SLibrary.Entities;

namespace GALREVAN.SLibrary.Business
{
    public interface IEtlLibraryStatisticRepository
    {
        Task<List<Entities.EtlLibraryStatistic>> SaveAsync(Guid applicationId, List<Entities.EtlLibraryStatistic> listStatisticLibrary);
        Task<IEnumerable<Entities.EtlLibraryStatistic>> GetAsync(Guid applicationId, ETLLibraryStatisticQueryModel model);
    }
}
