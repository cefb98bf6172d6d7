using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.ResContacts.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.BaseContact.Business.ResPartners
{
    /// <summary>
    /// Reads and saves partners.
    /// </summary>
    public interface IResPartnerService
    {
        /// <summary>
        /// The partner of any kind with this code, or null.
        /// </summary>
        Task<ResPartnerEntity> FindByCodeAsync(Guid applicationId, string code);

        /// <summary>
        /// The partner of this kind with this code, or null.
        /// </summary>
        Task<ResPartnerEntity> FindByCodeAsync(Guid applicationId, string type, string code);

        /// <summary>
        /// Adds the partners, or replaces those whose id is stored already.
        /// </summary>
        Task SaveAsync(Guid applicationId, List<ResPartnerEntity> partners, RequestUser actor);

        Task SaveAsync(Guid applicationId, ResPartnerEntity partner, RequestUser actor);

        Task<Pagination<ResPartnerEntity>> GetAllAsync(Guid applicationId, ResPartnerQueryModel queryModel);
    }
}
