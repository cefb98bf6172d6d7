// Stand-in for Syncfusion.Pdf.Barcode.TextLocation: the barcodes drawn by the stand-in carry no text.
namespace Syncfusion.Pdf.Barcode
{
    public enum TextLocation
    {
        None
    }
}
