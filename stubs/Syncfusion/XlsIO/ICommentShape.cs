// Stand-in for Syncfusion.XlsIO.ICommentShape (implemented by XlsComment over a ClosedXML cell comment).
namespace Syncfusion.XlsIO
{
    public interface ICommentShape
    {
        string Text { get; set; }
    }
}
