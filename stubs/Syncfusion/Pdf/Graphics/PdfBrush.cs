// Stand-in for Syncfusion.Pdf.Graphics.PdfBrush: what fills shapes and text, a PDFsharp brush.
using PdfSharp.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public abstract class PdfBrush
    {
        internal abstract XBrush XBrush { get; }
        internal abstract XColor XColor { get; }
    }
}
