// Stand-in for Syncfusion.DocIO.DLS.WPageSetup: a section's page, written as OpenXML section properties by DocxWriter.
using Syncfusion.Drawing;

namespace Syncfusion.DocIO.DLS
{
    public class WPageSetup
    {
        private PageOrientation _orientation;

        internal WPageSetup()
        {
        }

        /// <summary>Points; A4 unless changed.</summary>
        public SizeF PageSize { get; set; } = new SizeF(595.3f, 841.9f);
        public MarginsF Margins { get; } = new MarginsF();

        /// <summary>Turning the page also swaps the page width and height.</summary>
        public PageOrientation Orientation
        {
            get => _orientation;
            set
            {
                var landscape = value == PageOrientation.Landscape;
                if (landscape != PageSize.Width > PageSize.Height)
                {
                    PageSize = new SizeF(PageSize.Height, PageSize.Width);
                }
                _orientation = value;
            }
        }
    }
}
