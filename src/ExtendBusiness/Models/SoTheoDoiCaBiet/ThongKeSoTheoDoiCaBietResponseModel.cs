namespace GALREVAN.SLibrary.ExtendBusiness.Models.SoTheoDoiCaBiet
{
    /// <summary>
    /// Row of BctkSoTheoDoiCaBiet: one metadata field of one copy; FieldValuesChild is the price.
    /// </summary>
    public class ThongKeSoTheoDoiCaBietResponseModel
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public string FieldName { get; set; }
        public string FieldValues { get; set; }
        public string FieldValuesChild { get; set; }
    }
}
