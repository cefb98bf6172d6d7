using GALREVAN.BaseService.Business.Sequence.Models;
using System;
using System.Threading.Tasks;

namespace GALREVAN.BaseService.Business.Sequence
{
    /// <summary>
    /// Hands out numbers of named sequences.
    /// </summary>
    public interface ISequenceService
    {
        /// <summary>
        /// The next value of the sequence with this code (1 for a new sequence); with save false the
        /// value is only looked at, not taken.
        /// </summary>
        Task<SequenceResponseModel> GetNextSequenceByCode(Guid applicationId, string code, bool save);
    }
}
