namespace GALREVAN.SLibrary.Models
{
    /// <summary>
    /// Selects reader cards to print, either by a range of card numbers or by a list of codes.
    /// </summary>
    public class ReaderCardQueryModel
    {
        public int? startCode { get; set; }
        public int? endCode { get; set; }
        public List<string> codes { get; set; }
    }
}
