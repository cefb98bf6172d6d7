// Stand-in for Syncfusion.DocIO.DLS.IWSection (implemented by WSection, written as an OpenXML section).
namespace Syncfusion.DocIO.DLS
{
    public interface IWSection
    {
        WPageSetup PageSetup { get; }

        IWTable AddTable();
        IWParagraph AddParagraph();
    }
}
