// Stand-in for Syncfusion.Pdf.Graphics.PdfFont: a PDFsharp font (Unicode encoded, so Vietnamese text shows).
using PdfSharp.Drawing;
using Syncfusion.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public abstract class PdfFont
    {
        private static readonly XGraphics Measure =
            XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);

        internal PdfFont(XFont font)
        {
            XFont = font;
        }

        internal XFont XFont { get; }

        /// <summary>Width and line height of the text, in points.</summary>
        public SizeF MeasureString(string text, PdfStringFormat format)
        {
            XSize size;
            lock (Measure)
            {
                size = Measure.MeasureString(text, XFont);
            }
            return new SizeF((float)size.Width, (float)size.Height);
        }
    }
}
