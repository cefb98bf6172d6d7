// Stand-in for Syncfusion.DocIO.DLS.WParagraphFormat: paragraph formatting, written as OpenXML paragraph properties by DocxWriter.
namespace Syncfusion.DocIO.DLS
{
    public class WParagraphFormat
    {
        internal WParagraphFormat()
        {
        }

        public HorizontalAlignment HorizontalAlignment { set => Alignment = value; }
        /// <summary>Points.</summary>
        public float BeforeSpacing { set => Before = value; }
        /// <summary>Points.</summary>
        public float AfterSpacing { set => After = value; }
        /// <summary>Points, 12 being single spacing.</summary>
        public float LineSpacing { set => Line = value; }

        internal HorizontalAlignment? Alignment { get; private set; }
        internal float? Before { get; private set; }
        internal float? After { get; private set; }
        internal float? Line { get; private set; }
    }
}
