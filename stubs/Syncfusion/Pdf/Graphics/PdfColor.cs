// Stand-in for Syncfusion.Pdf.Graphics.PdfColor: an RGB colour, handed on to PDFsharp as an XColor.
using PdfSharp.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public struct PdfColor
    {
        public PdfColor(byte red, byte green, byte blue)
        {
            XColor = XColor.FromArgb(red, green, blue);
        }

        internal XColor XColor { get; }
    }
}
