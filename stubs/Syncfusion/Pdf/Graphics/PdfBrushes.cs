// Stand-in for Syncfusion.Pdf.Graphics.PdfBrushes: ready-made PDFsharp solid brushes.
namespace Syncfusion.Pdf.Graphics
{
    public static class PdfBrushes
    {
        public static PdfBrush Black => new PdfSolidBrush(new PdfColor(0, 0, 0));
        public static PdfBrush LightGray => new PdfSolidBrush(new PdfColor(211, 211, 211));
    }
}
