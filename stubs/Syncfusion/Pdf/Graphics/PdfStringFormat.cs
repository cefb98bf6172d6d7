// Stand-in for Syncfusion.Pdf.Graphics.PdfStringFormat: text is always laid out from its top left corner on one line.
namespace Syncfusion.Pdf.Graphics
{
    public class PdfStringFormat
    {
    }
}
