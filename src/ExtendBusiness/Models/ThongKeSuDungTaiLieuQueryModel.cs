namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// Filter of the document usage statistic (procedure BctkSuDungTaiLieu).
    /// </summary>
    public class ThongKeSuDungTaiLieuQueryModel
    {
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public Guid? CategoryTypeId { get; set; }
        public Guid? DepartmentGroupId { get; set; }
    }
}
