// Stand-in for Syncfusion.Pdf.Graphics.PdfFontStyle, handed on to PDFsharp as its font style.
namespace Syncfusion.Pdf.Graphics
{
    public enum PdfFontStyle
    {
        Bold = 1,
        Italic = 2
    }
}
