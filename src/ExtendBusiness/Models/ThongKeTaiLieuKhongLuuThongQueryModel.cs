namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// Paging of the non-circulated documents statistic.
    /// </summary>
    public class ThongKeTaiLieuKhongLuuThongQueryModel
    {
        public int? CurrentPage { get; set; }
        public int? PageSize { get; set; }
    }
}
