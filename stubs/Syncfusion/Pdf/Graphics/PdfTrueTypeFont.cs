// Stand-in for Syncfusion.Pdf.Graphics.PdfTrueTypeFont: a TrueType font read from a stream and embedded by PDFsharp.
using PdfSharp.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public class PdfTrueTypeFont : PdfFont
    {
        /// <summary>Reads the whole font file from the stream (from its start when it can seek); the style names the face the file holds.</summary>
        public PdfTrueTypeFont(Stream fontStream, float size, PdfFontStyle style)
            : base(PdfFontResolver.Font(PdfFontResolver.Register(fontStream), size,
                (style.HasFlag(PdfFontStyle.Bold) ? XFontStyleEx.Bold : XFontStyleEx.Regular)
                | (style.HasFlag(PdfFontStyle.Italic) ? XFontStyleEx.Italic : XFontStyleEx.Regular)))
        {
        }
    }
}
