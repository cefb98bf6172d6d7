// Stand-in for Syncfusion.Pdf.Graphics.PdfPen: a PDFsharp pen in the brush's colour.
using PdfSharp.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public class PdfPen
    {
        public PdfPen(PdfBrush brush, float width)
        {
            XPen = new XPen(brush.XColor, width);
        }

        internal XPen XPen { get; }
    }
}
