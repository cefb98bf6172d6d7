// Stand-in for Syncfusion.Pdf.Graphics.PdfBitmap: a JPEG, PNG or BMP image, read at once into a PDFsharp XImage.
using PdfSharp.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public class PdfBitmap
    {
        /// <summary>Reads the image; the stream may be closed afterwards.</summary>
        public PdfBitmap(Stream stream)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            copy.Position = 0;
            XImage = XImage.FromStream(copy);
        }

        internal XImage XImage { get; }
    }
}
