namespace GALREVAN.SLibrary.ExtendBusiness.Models.DKCBTheoKho
{
    /// <summary>
    /// Filter of the copy count by store, counted in the search index.
    /// </summary>
    public class DKCBTheoKhoQueryModel
    {
        public Guid? BaseOrganizationId { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
    }
}
