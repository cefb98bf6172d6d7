namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Barcode
{
    /// <summary>
    /// Storage of label print templates; registered, no member is used yet.
    /// </summary>
    public class LabelPrintTemplateRepository : ILabelPrintTemplateRepository
    {
    }
}
