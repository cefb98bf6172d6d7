/*
 * Combines the inherited file search query with barcode sheet layout settings: labels per line,
 * gap, page size, record number and numbering fields. It also carries optional border and
 * separator line settings. It implements ILibraryDKCBCodeGenerator. The size and appearance
 * settings are nullable, so a caller can leave any of them unset. The sizes here are float, while
 * the label print template models use decimal.
 */
using GALREVAN.FileManagementService.Models;
using GALREVAN.SLibrary.Models;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Model
{
    public class LibraryBarcodeQueryModel:FileSearchQueryModel, ILibraryDKCBCodeGenerator
    {
        public bool? IsClassify { get; set; }
        /// <summary>
        /// Nullable so a request can omit it and leave the layout to other settings.
        /// </summary>
        public int? BarcodeInLine { get; set; }
        public float? BarcodeGapMm { get; set; }
        public float? PageWidthMm { get; set; }
        public float? PageHeightMm { get; set; }
        public string Prefix { get ; set ; }
        public string Suffix { get ; set ; }
        public int NumberNext { get ; set ; }
        public int NumberIncrement { get ; set ; }
        public int Padding { get ; set ; }

        /// <summary>
        /// A plain int, so it defaults to 0 when the request omits it.
        /// </summary>
        public int RecordNumber { get ; set ; }

        // Appearance Options
        public bool? ShowBorder { get; set; }
        public float? BorderWidthMm { get; set; }
        public string? BorderColor { get; set; }
        public string? BorderStyle { get; set; }
        public float? BorderRadiusMm { get; set; }
        public float? BorderInsetMm { get; set; }

        public bool? ShowSeparatorLine { get; set; }
        public float? SeparatorLineYMm { get; set; }
        public string? SeparatorLineStyle { get; set; }
        public float? SeparatorLineWidthMm { get; set; }
        public string? SeparatorLineColor { get; set; }
        public float? SeparatorLineInsetMm { get; set; }
    }
}
