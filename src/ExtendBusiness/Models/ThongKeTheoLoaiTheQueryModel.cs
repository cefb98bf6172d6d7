namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// Filter of the statistic by card type (procedure BctkLoaiThe).
    /// </summary>
    public class ThongKeTheoLoaiTheQueryModel
    {
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public Guid? ReaderCardTypeId { get; set; }
        public Guid? DepartmentGroupId { get; set; }
    }
}
