namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// Filter of the deposit and fine statistic (procedure BctkTienCocPhat).
    /// </summary>
    public class ThongKeTienCocPhatQueryModel
    {
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public Guid? DepartmentGroupId { get; set; }
        public Guid? ArchiveTypeId { get; set; }
    }
}
