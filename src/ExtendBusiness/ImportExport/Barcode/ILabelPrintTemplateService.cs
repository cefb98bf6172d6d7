namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Barcode
{
    /// <summary>
    /// Label print templates; registered, no member is used yet.
    /// </summary>
    public interface ILabelPrintTemplateService
    {
    }
}
