// Stand-in for Syncfusion.DocIO.DLS.WParagraphStyle: a named paragraph style, written into the OpenXML styles part by DocxWriter.
namespace Syncfusion.DocIO.DLS
{
    public class WParagraphStyle : IWParagraphStyle
    {
        internal WParagraphStyle(string name)
        {
            Name = name;
        }

        internal string Name { get; }
        public WCharacterFormat CharacterFormat { get; } = new WCharacterFormat();
        public WParagraphFormat ParagraphFormat { get; } = new WParagraphFormat();
    }
}
