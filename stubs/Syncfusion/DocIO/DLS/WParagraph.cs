// Stand-in for Syncfusion.DocIO.DLS.WParagraph: a paragraph of text ranges, written as an OpenXML paragraph by DocxWriter.
namespace Syncfusion.DocIO.DLS
{
    public class WParagraph : IWParagraph
    {
        internal WParagraph()
        {
        }

        internal List<WTextRange> Ranges { get; } = new();
        public WParagraphFormat ParagraphFormat { get; } = new WParagraphFormat();

        public IWTextRange AppendText(string text)
        {
            var range = new WTextRange(text);
            Ranges.Add(range);
            return range;
        }
    }
}
