namespace GALREVAN.SLibrary.ExtendBusiness.Models.SoTheoDoiBaoTapChi
{
    /// <summary>
    /// Filter and paging of the periodicals register: archive type codes and creation dates.
    /// </summary>
    public class SoTheoDoiBaoTapChiQueryModel
    {
        public int? CurrentPage { get; set; }
        public int? PageSize { get; set; }
        public List<string> ArchiveTypeCodes { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
    }
}
