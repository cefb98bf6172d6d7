// Stand-in for Syncfusion.DocIO.DLS.WTextRange: a piece of text with one format, written as an OpenXML run by DocxWriter.
namespace Syncfusion.DocIO.DLS
{
    public class WTextRange : IWTextRange
    {
        internal WTextRange(string text)
        {
            Text = text;
        }

        internal string Text { get; }
        public WCharacterFormat CharacterFormat { get; } = new WCharacterFormat();
    }
}
