using System;

namespace GALREVAN.BaseService.Entities
{
    /// <summary>
    /// A numbering sequence, table Sequences: the last value handed out under a code, written with
    /// at least Padding digits.
    /// </summary>
    public class SequenceEntity
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Code { get; set; }
        public long CurrentValue { get; set; }
        public int Padding { get; set; }
    }
}
