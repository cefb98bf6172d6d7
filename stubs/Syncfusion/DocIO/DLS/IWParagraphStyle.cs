// Stand-in for Syncfusion.DocIO.DLS.IWParagraphStyle (implemented by WParagraphStyle, written as an OpenXML paragraph style).
namespace Syncfusion.DocIO.DLS
{
    public interface IWParagraphStyle
    {
        WCharacterFormat CharacterFormat { get; }
        WParagraphFormat ParagraphFormat { get; }
    }
}
