namespace GALREVAN.QRService.ExtendBusiness
{
    /// <summary>
    /// Produces barcodes and QR codes.
    /// </summary>
    public interface IBarcodeService
    {
    }
}
