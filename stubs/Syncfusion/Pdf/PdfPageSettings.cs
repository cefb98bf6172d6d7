// Stand-in for Syncfusion.Pdf.PdfPageSettings: size and margins for the PDFsharp pages added afterwards.
using Syncfusion.Drawing;

namespace Syncfusion.Pdf
{
    public class PdfPageSettings
    {
        internal PdfPageSettings()
        {
        }

        public PdfMargins Margins { get; } = new PdfMargins();

        /// <summary>Points; A4 unless changed.</summary>
        public SizeF Size { get; set; } = PageSize.A4;
    }
}
