// Stand-in for Syncfusion.Pdf.Graphics.PdfFontFamily: the standard font, drawn by PDFsharp with a system sans-serif font (see PdfFontResolver).
namespace Syncfusion.Pdf.Graphics
{
    public enum PdfFontFamily
    {
        Helvetica
    }
}
