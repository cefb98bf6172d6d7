// Stand-in for the page margins of Syncfusion.Pdf: where drawing starts on PDFsharp pages added afterwards.
namespace Syncfusion.Pdf
{
    public class PdfMargins
    {
        internal PdfMargins()
        {
        }

        /// <summary>The same margin, in points, on every side.</summary>
        public float All { set => Value = value; }

        internal float Value { get; private set; } = 40f;
    }
}
