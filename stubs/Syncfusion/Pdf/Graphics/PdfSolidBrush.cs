// Stand-in for Syncfusion.Pdf.Graphics.PdfSolidBrush: a PDFsharp solid brush.
using PdfSharp.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public class PdfSolidBrush : PdfBrush
    {
        public PdfSolidBrush(PdfColor color)
        {
            XColor = color.XColor;
            XBrush = new XSolidBrush(color.XColor);
        }

        internal override XBrush XBrush { get; }
        internal override XColor XColor { get; }
    }
}
