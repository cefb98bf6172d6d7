// Stand-in for Syncfusion.DocIO.DLS.WordDocument: sections and paragraph styles kept in memory, read from and written
// to .docx with DocumentFormat.OpenXml (DocxWriter). A document read from a file keeps that file's package (styles,
// headers, pictures) and the content of its sections as they were; sections added here are written from this model.
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Syncfusion.DocIO.DLS
{
    public class WordDocument : IDisposable
    {
        private readonly List<WSection> _sections = new();

        /// <summary>An empty document, without sections.</summary>
        public WordDocument()
        {
        }

        /// <summary>Reads a .docx from the stream's current position.</summary>
        public WordDocument(Stream stream, FormatType type)
        {
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                Source = copy.ToArray();
            }
            using var package = WordprocessingDocument.Open(new MemoryStream(Source), false);
            var content = new List<OpenXmlElement>();
            foreach (var element in package.MainDocumentPart.Document.Body.ChildElements)
            {
                if (element is W.SectionProperties last)
                {
                    _sections.Add(new WSection(content, (W.SectionProperties)last.CloneNode(true)));
                    content = new List<OpenXmlElement>();
                    continue;
                }
                var clone = element.CloneNode(true);
                var inner = (clone as W.Paragraph)?.ParagraphProperties?.SectionProperties;
                if (inner == null)
                {
                    content.Add(clone);
                    continue;
                }
                inner.Remove();
                content.Add(clone);
                _sections.Add(new WSection(content, inner));
                content = new List<OpenXmlElement>();
            }
            if (content.Count > 0 || _sections.Count == 0)
            {
                _sections.Add(new WSection(content, null));
            }
        }

        /// <summary>The bytes of the file the document was read from, or null.</summary>
        internal byte[] Source { get; }
        internal List<WParagraphStyle> ParagraphStyles { get; } = new();

        public IList<WSection> Sections => _sections;

        public IWSection AddSection()
        {
            var section = new WSection();
            _sections.Add(section);
            return section;
        }

        public IWParagraphStyle AddParagraphStyle(string name)
        {
            var style = new WParagraphStyle(name);
            ParagraphStyles.Add(style);
            return style;
        }

        /// <summary>Writes the document as .docx, ending with a paragraph noting that it was made unlicensed.</summary>
        public void Save(Stream stream, FormatType type) => DocxWriter.Write(this, stream);

        public void Dispose()
        {
        }
    }
}
