// Stand-in for Syncfusion.DocIO.DLS.IWTextRange (implemented by WTextRange, written as an OpenXML run).
namespace Syncfusion.DocIO.DLS
{
    public interface IWTextRange
    {
        WCharacterFormat CharacterFormat { get; }
    }
}
