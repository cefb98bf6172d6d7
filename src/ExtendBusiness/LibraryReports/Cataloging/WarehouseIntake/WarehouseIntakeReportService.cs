/*
 * Builds an Excel intake list with one row per parent record and a count of its variant copies.
 * Pairs from the injected data service, filtered by library and intake date range, are folded into
 * a dictionary keyed by parent id: the first pair for a parent creates a row that snapshots its
 * metadata, and every pair raises that row's quantity. Rows are sorted by Mfn, then written into a
 * template worksheet, with unit price and line total as numbers when the price parses. Template
 * rows past the data are deleted and the filled block is autofitted.
 */
using GALREVAN.FileManagementService.Entities;
using GALREVAN.SLibrary.Business.Helper;
using GALREVAN.SLibrary.Common.SearchServices.QueryModels;
using GALREVAN.SLibrary.ExtendBusiness.LibraryReports.Helpers;
using GALREVAN.SLibrary.ExtendBusiness.Models.DanhMucNhapKho;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.XlsIO;

namespace GALREVAN.SLibrary.ExtendBusiness.LibraryReports.Cataloging.WarehouseIntake
{
    public class WarehouseIntakeReportService : IWarehouseIntakeReportService
    {
        private readonly IVariantReportDataService _reportDataService;

        public WarehouseIntakeReportService(IVariantReportDataService reportDataService)
        {
            _reportDataService = reportDataService;
        }

        public async Task<MemoryStream> ExportFileExcelWarehouseIntakeAsync(
            Guid applicationId,
            DanhMucNhapKhoQueryModel queryModel)
        {
            var records = await GetListWarehouseIntakeAsync(applicationId, queryModel);

            return LibraryReportExcelHelper.Export("TemplateDanhMucNhapKho", worksheet =>
            {
                BuildWorksheetExcelWarehouseIntake(worksheet, records);
            });
        }

        private async Task<List<WarehouseIntakeRow>> GetListWarehouseIntakeAsync(
            Guid applicationId,
            DanhMucNhapKhoQueryModel queryModel)
        {
            var conditions = new List<FilterCondition>();
            LibraryReportFilterHelper.AddEqualCondition(conditions, "DepartmentGroup", queryModel.LibraryId?.ToString());
            LibraryReportFilterHelper.AddDateRangeCondition(conditions, "952d", queryModel.IntakeDateFrom, queryModel.IntakeDateTo);

            // Null instead of an empty filter when no condition was added; no archive type is
            // passed here, so the reader's default applies.
            QueryFilter filters = conditions.Count == 0
                ? null
                : new QueryFilter { CombineOperator = LogicalOperator.AND, Conditions = conditions };

            var records = new Dictionary<Guid, WarehouseIntakeRow>();
            // The variant is discarded and only its parent counts, so three copies of one title
            // give one row with Quantity 3.
            await foreach (var (_, parent) in _reportDataService.ReadAsync(applicationId, filters))
            {
                if (!records.TryGetValue(parent.Id, out var row))
                {
                    records[parent.Id] = row = new WarehouseIntakeRow(parent);
                }

                row.Quantity++;
            }

            // Rows are sorted by Mfn, ordinal and case-insensitive, so the serial numbers in
            // column 1 follow that order.
            return records.Values
                .OrderBy(row => row.Mfn, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Writes rows from row 2, copying each column's style from row 2; columns are serial, Mfn,
        /// title, place, year, classification, unit price, quantity and total.
        /// </summary>
        private static void BuildWorksheetExcelWarehouseIntake(IWorksheet worksheet, IReadOnlyList<WarehouseIntakeRow> records)
        {
            const int TemplateFirstRow = 2;
            const int ColumnCount = 9;

            // Read before any row is written, so it measures the template's own used rows, which
            // bound the deletion below.
            var lastRowNumber = worksheet.UsedRange.LastRow;

            for (int i = 0; i < records.Count; i++)
            {
                var row = TemplateFirstRow + i;
                var data = records[i];

                for (int col = 1; col <= ColumnCount; col++)
                {
                    worksheet.Range[row, col].CellStyle = worksheet.Range[TemplateFirstRow, col].CellStyle;
                }

                worksheet.Range[row, 1].Number = i + 1;
                worksheet.Range[row, 2].Text = data.Mfn ?? string.Empty;
                worksheet.Range[row, 3].Text = data.Title ?? string.Empty;
                worksheet.Range[row, 4].Text = data.PublicationPlace;
                worksheet.Range[row, 5].Text = data.PublicationYear;
                worksheet.Range[row, 6].Text = data.Classification;
                worksheet.Range[row, 8].Number = data.Quantity;

                // The styles allow only a decimal point and a leading sign, hence the Trim; "12.5"
                // with Quantity 3 gives 12.5 and a total of 37.5, while "12,000" or a null price
                // fails and falls to the text branch.
                if (decimal.TryParse(
                    data.Price?.Trim(),
                    NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign,
                    CultureInfo.InvariantCulture,
                    out var priceValue))
                {
                    worksheet.Range[row, 7].Number = (double)priceValue;
                    worksheet.Range[row, 9].Number = (double)(priceValue * data.Quantity);
                }
                else
                {
                    // An unparsed price keeps its raw text and leaves the total blank rather than
                    // zero.
                    worksheet.Range[row, 7].Text = data.Price ?? string.Empty;
                    worksheet.Range[row, 9].Text = string.Empty;
                }
            }

            // First row after the data; with 3 records and a template used to row 50, rows 5 to 50
            // (46 rows) are deleted, and with no records the deletion starts at row 2 itself.
            var dataLastRowNumber = TemplateFirstRow + records.Count;
            if (dataLastRowNumber <= lastRowNumber)
            {
                worksheet.DeleteRow(dataLastRowNumber, lastRowNumber - dataLastRowNumber + 1);
            }

            // Skipped for an empty list, where the range would end above its start row.
            if (records.Count > 0)
            {
                worksheet.Range[$"A{TemplateFirstRow}:I{dataLastRowNumber - 1}"].AutofitRows();
            }
        }

        /// <summary>
        /// Per-parent row whose metadata is read once from the first pair seen, using the same Mfn
        /// and title fallbacks as the variant catalog; Quantity is the only mutable member and
        /// counts the pairs.
        /// </summary>
        private sealed class WarehouseIntakeRow
        {
            public WarehouseIntakeRow(NodeEntity parent)
            {
                Mfn = parent.MetadataObj?.Any(field => field.FieldName == "BibIndex") == true
                    ? MetadataFieldHelper.GetMetaDataFieldValue(parent.MetadataObj, "BibIndex")
                    : parent.Code;
                Title = parent.Name ?? MetadataFieldHelper.GetMetaDataFieldValue(parent.MetadataContentObj, "245a");
                PublicationPlace = MetadataFieldHelper.GetMetaDataFieldValue(parent.MetadataContentObj, "260a");
                PublicationYear = MetadataFieldHelper.GetMetaDataFieldValue(parent.MetadataContentObj, "260c");
                Classification = MetadataFieldHelper.GetMetaDataFieldValue(parent.MetadataContentObj, "082a");
                Price = MetadataFieldHelper.GetMetaDataFieldValue(parent.MetadataContentObj, "020c");
            }

            public string Mfn { get; }
            public string Title { get; }
            public string PublicationPlace { get; }
            public string PublicationYear { get; }
            public string Classification { get; }
            public string Price { get; }
            public long Quantity { get; set; }
        }
    }
}
