namespace GALREVAN.BaseService.Business.Sequence.Models
{
    /// <summary>
    /// A value handed out by a sequence.
    /// </summary>
    public class SequenceResponseModel
    {
        public string Value { get; set; }
    }
}
