// Stand-in for Syncfusion.Pdf.PdfDocumentPageCollection: adds PDFsharp pages to a PdfDocument.
namespace Syncfusion.Pdf
{
    public class PdfDocumentPageCollection
    {
        private readonly PdfDocument _document;

        internal PdfDocumentPageCollection(PdfDocument document)
        {
            _document = document;
        }

        /// <summary>A new page of the current page settings at the end of the document.</summary>
        public PdfPage Add() => _document.AddPage();
    }
}
