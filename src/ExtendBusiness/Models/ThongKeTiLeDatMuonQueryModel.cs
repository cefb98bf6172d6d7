namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// Filter of the borrowing-rate statistic (procedure BctkTiLeDatMuon); Rate is the minimum rate.
    /// </summary>
    public class ThongKeTiLeDatMuonQueryModel
    {
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public decimal? Rate { get; set; }
    }
}
