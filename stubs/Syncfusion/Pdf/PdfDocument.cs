// Stand-in for Syncfusion.Pdf.PdfDocument: a PDFsharp document. Saving writes a line on the first page noting that
// the file was made unlicensed.
using PdfSharp.Drawing;
using Syncfusion.Licensing;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf
{
    public class PdfDocument
    {
        private readonly PdfSharp.Pdf.PdfDocument _document = new();
        private readonly List<PdfPage> _pages = new();

        public PdfDocument()
        {
            Pages = new PdfDocumentPageCollection(this);
            // PDFsharp writes an empty content stream (a page nothing was drawn on) as a broken compressed stream.
            _document.Options.CompressContentStreams = false;
        }

        public PdfPageSettings PageSettings { get; } = new PdfPageSettings();
        public PdfDocumentPageCollection Pages { get; }

        internal PdfPage AddPage()
        {
            var page = _document.AddPage();
            page.Width = XUnit.FromPoint(PageSettings.Size.Width);
            page.Height = XUnit.FromPoint(PageSettings.Size.Height);
            var result = new PdfPage(page, PageSettings.Margins.Value);
            _pages.Add(result);
            return result;
        }

        /// <summary>Writes the PDF; a document without pages gets one page for the unlicensed note.</summary>
        public void Save(Stream stream)
        {
            if (_pages.Count == 0)
            {
                AddPage();
            }
            EndDrawing();
            var first = _pages[0].Page;
            using (var graphics = XGraphics.FromPdfPage(first, XGraphicsPdfPageOptions.Append))
            {
                var font = PdfFontResolver.NoteFont(6);
                var width = graphics.MeasureString(UnlicensedNote.Text, font).Width;
                var available = first.Width.Point - 4;
                if (width > available)
                {
                    font = PdfFontResolver.NoteFont(6 * available / width);
                }
                graphics.DrawString(UnlicensedNote.Text, font, XBrushes.Black,
                    new XRect(2, 0, available, first.Height.Point - 1), XStringFormats.BottomLeft);
            }
            _document.Save(stream, false);
        }

        public void Close(bool completely)
        {
            EndDrawing();
            _document.Dispose();
        }

        private void EndDrawing()
        {
            foreach (var page in _pages)
            {
                page.Graphics.XGraphics.Dispose();
            }
        }
    }
}
