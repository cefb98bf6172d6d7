namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// Filter of the reader cards issued statistic (procedure BctkTheBanDoc).
    /// </summary>
    public class ThongKeSoLuongDocGiaCapTheQueryModel
    {
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public Guid? DepartmentGroupId { get; set; }
    }
}
