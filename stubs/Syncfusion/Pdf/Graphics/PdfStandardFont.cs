// Stand-in for Syncfusion.Pdf.Graphics.PdfStandardFont: Helvetica, drawn by PDFsharp with a system sans-serif font (see PdfFontResolver).
using PdfSharp.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public class PdfStandardFont : PdfFont
    {
        public PdfStandardFont(PdfFontFamily fontFamily, float size)
            : base(PdfFontResolver.Font(PdfFontResolver.SansFamily, size, XFontStyleEx.Regular))
        {
        }
    }
}
