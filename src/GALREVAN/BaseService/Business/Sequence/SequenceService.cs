/*
 * Hands out the next value of a numbering sequence kept per application and code, as zero-padded
 * text. A missing row is created in memory at value zero, and the value is advanced by one. Only
 * when save is set is the row added and the new value written back, so save false returns a
 * preview and leaves the table unchanged.
 */
using GALREVAN.BaseService.Business.Sequence.Models;
using GALREVAN.BaseService.Entities;
using GALREVAN.SLibrary.DB;
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading.Tasks;

namespace GALREVAN.BaseService.Business.Sequence
{
    /// <summary>
    /// Sequences from the Sequences table; a missing sequence is created at its first value.
    /// </summary>
    public class SequenceService : ISequenceService
    {
        private readonly SLibraryDbContext _context;

        public SequenceService(SLibraryDbContext context)
        {
            _context = context;
        }

        public async Task<SequenceResponseModel> GetNextSequenceByCode(Guid applicationId, string code, bool save)
        {
            var sequence = await _context.Sequences
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Code == code);
            if (sequence == null)
            {
                sequence = new SequenceEntity { Id = Guid.NewGuid(), ApplicationId = applicationId, Code = code };
                if (save)
                {
                    _context.Sequences.Add(sequence);
                }
            }
            // A new sequence starts at CurrentValue 0, so its first value is 1.
            var next = sequence.CurrentValue + 1;
            if (save)
            {
                sequence.CurrentValue = next;
                await _context.SaveChangesAsync();
            }
            // PadLeft only widens: 42 with Padding 5 gives "00042", while 123456 with Padding 5
            // stays "123456".
            return new SequenceResponseModel { Value = next.ToString().PadLeft(sequence.Padding, '0') };
        }
    }
}
