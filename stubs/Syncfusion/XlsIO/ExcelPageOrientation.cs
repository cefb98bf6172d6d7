// Stand-in for Syncfusion.XlsIO.ExcelPageOrientation, handed on to ClosedXML as its matching value.
namespace Syncfusion.XlsIO
{
    /// <summary>Printed page orientation.</summary>
    public enum ExcelPageOrientation
    {
        Portrait,
        Landscape
    }
}
