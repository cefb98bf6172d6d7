namespace GALREVAN.SLibrary.ExtendBusiness.Models.SoTheoDoiCaBiet
{
    /// <summary>
    /// Filter and paging of the individual register.
    /// </summary>
    public class ThongKeSoTheoDoiCaBietQueryModel
    {
        public int? CurrentPage { get; set; }
        public int? PageSize { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
    }
}
