using GALREVAN.Dictionary.Entities;
using System;
using System.Threading.Tasks;

namespace GALREVAN.Dictionary.SystemParameters.Business
{
    /// <summary>
    /// Reads system parameters.
    /// </summary>
    public interface ISysParamService
    {
        /// <summary>
        /// The parameter with this key, or null.
        /// </summary>
        Task<SysParam> FindByKeyAsync(Guid applicationId, string key);
    }
}
