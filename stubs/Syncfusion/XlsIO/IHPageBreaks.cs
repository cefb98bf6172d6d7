// Stand-in for Syncfusion.XlsIO.IHPageBreaks (implemented by XlsWorksheet; ClosedXML row breaks).
namespace Syncfusion.XlsIO
{
    public interface IHPageBreaks
    {
        /// <summary>Starts a new printed page at the range's first row.</summary>
        void Add(IRange location);
    }
}
