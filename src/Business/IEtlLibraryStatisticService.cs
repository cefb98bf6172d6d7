/*
 * Service contract for library statistics: generate and store months now, queue one month as a
 * background job from a date, or read stored months merged into one record.
 */
using System.Collections.Generic;
using System;
using GALREVAN.SLibrary.Entities.Model;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.Business
{
    public interface IEtlLibraryStatisticService
    {
        Task<List<Entities.EtlLibraryStatistic>> SaveAsync(Guid applicationId, ETLLibraryStatisticQueryModel model);

        Task<Entities.EtlLibraryStatistic> GetAsync(Guid applicationId, ETLLibraryStatisticQueryModel model);
        void JobSaveAsync(Guid applicationId, DateTime date);
    }
}
