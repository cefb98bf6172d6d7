// Stand-in for Syncfusion.Pdf.PdfPage: a PDFsharp page and the one graphics object that draws on it.
using PdfSharp.Drawing;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf
{
    public class PdfPage
    {
        internal PdfPage(PdfSharp.Pdf.PdfPage page, float margin)
        {
            Page = page;
            var graphics = XGraphics.FromPdfPage(page);
            graphics.TranslateTransform(margin, margin);
            Graphics = new PdfGraphics(graphics);
        }

        internal PdfSharp.Pdf.PdfPage Page { get; }

        /// <summary>Draws from the top left corner inside the margins, in points.</summary>
        public PdfGraphics Graphics { get; }
    }
}
