// Stand-in for Syncfusion.DocIO.DLS.IWParagraph (implemented by WParagraph, written as an OpenXML paragraph).
namespace Syncfusion.DocIO.DLS
{
    public interface IWParagraph
    {
        WParagraphFormat ParagraphFormat { get; }

        /// <summary>Adds text at the end of the paragraph; "\n" in it breaks the line.</summary>
        IWTextRange AppendText(string text);
    }
}
