// Stand-in for Syncfusion.DocIO.DLS.WSection: a section's page and body, written as OpenXML body content and
// section properties by DocxWriter. A section read from a file keeps its OpenXML content as it was.
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Syncfusion.DocIO.DLS
{
    public class WSection : IWSection
    {
        internal WSection()
        {
        }

        /// <summary>Content and section properties of a section read from a file; null for a new section.</summary>
        internal WSection(List<OpenXmlElement> content, SectionProperties properties)
        {
            LoadedContent = content;
            LoadedProperties = properties;
        }

        internal List<OpenXmlElement> LoadedContent { get; }
        internal SectionProperties LoadedProperties { get; }
        internal WTextBody Body { get; } = new WTextBody();

        public WPageSetup PageSetup { get; } = new WPageSetup();

        public IWTable AddTable()
        {
            var table = new WTable(this);
            Body.Items.Add(table);
            return table;
        }

        public IWParagraph AddParagraph() => Body.AddParagraph();
    }
}
