// Stand-in for Syncfusion.DocIO.DLS.WTextBody: paragraphs and tables in order (a section's body or a table cell), written by DocxWriter.
namespace Syncfusion.DocIO.DLS
{
    public class WTextBody
    {
        internal WTextBody()
        {
        }

        /// <summary>WParagraph and WTable items in document order.</summary>
        internal List<object> Items { get; } = new();

        public IReadOnlyList<IWParagraph> Paragraphs => Items.OfType<WParagraph>().ToList();

        public IWParagraph AddParagraph()
        {
            var paragraph = new WParagraph();
            Items.Add(paragraph);
            return paragraph;
        }
    }
}
