// Part of the Syncfusion stand-in: implements Syncfusion.XlsIO.ICommentShape over a ClosedXML cell comment.
using ClosedXML.Excel;

namespace Syncfusion.XlsIO
{
    internal sealed class XlsComment : ICommentShape
    {
        private readonly IXLComment _comment;

        internal XlsComment(IXLComment comment)
        {
            _comment = comment;
        }

        public string Text
        {
            get => _comment.Text;
            set
            {
                _comment.ClearText();
                _comment.AddText(value ?? "");
            }
        }
    }
}
