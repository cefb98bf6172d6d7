// Stand-in for Syncfusion.DocIO.DLS.PageOrientation, written as the OpenXML section's page orientation.
namespace Syncfusion.DocIO.DLS
{
    public enum PageOrientation
    {
        Portrait,
        Landscape
    }
}
