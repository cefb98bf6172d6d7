namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// Filter of the copies-on-loan statistic.
    /// </summary>
    public class ThongKeTongSoDKCBDangChoMuonQueryModel
    {
        public DateTime? BorrowDateFrom { get; set; }
        public DateTime? BorrowDateTo { get; set; }
    }
}
