namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// Filter of the service statistic (procedure BctkTinhHinhPhucVu).
    /// </summary>
    public class ThongKeTinhHinhPhucVuQueryModel
    {
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public Guid? CategoryTypeId { get; set; }
        public Guid? DepartmentGroupId { get; set; }
    }
}
