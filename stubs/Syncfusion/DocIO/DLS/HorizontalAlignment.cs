// Stand-in for Syncfusion.DocIO.DLS.HorizontalAlignment, written as the paragraph's OpenXML justification.
namespace Syncfusion.DocIO.DLS
{
    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right
    }
}
