namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// Filter of the delivery register statistic.
    /// </summary>
    public class ThongKeSoGiaoNhanHoSoTaiLieuQueryModel
    {
        public DateTime? BorrowDateFrom { get; set; }
        public DateTime? BorrowDateTo { get; set; }
        public Guid? DepartmentGroupId { get; set; }
    }
}
