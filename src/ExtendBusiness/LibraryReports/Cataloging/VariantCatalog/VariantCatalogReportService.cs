/*
 * Builds an Excel register with one row per variant copy, by reading variant and parent pairs
 * through the injected data service and then filling a template worksheet. The query model becomes
 * an AND filter over library, warehouse, cataloging date range and registration code range, and
 * its archive type goes straight to the reader. Every pair is mapped into a response model before
 * any cell is written, so the whole result is held in memory at once. The worksheet step copies
 * the template row's style onto each data row, writes the values, deletes the unused template rows
 * and autofits the filled block.
 */
using GALREVAN.FileManagementService.Entities;
using GALREVAN.SLibrary.Business.Helper;
using GALREVAN.SLibrary.Common.SearchServices.QueryModels;
using GALREVAN.SLibrary.ExtendBusiness.LibraryReports.Helpers;
using GALREVAN.SLibrary.ExtendBusiness.Models.DanhMucSoDangKyCaBiet;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.XlsIO;

namespace GALREVAN.SLibrary.ExtendBusiness.LibraryReports.Cataloging.VariantCatalog
{
    public class VariantCatalogReportService : IVariantCatalogReportService
    {
        /// <summary>
        /// Template handed to the export helper; the row and column constants in
        /// BuildWorksheetExcelVariantCatalog describe the layout it is filled into.
        /// </summary>
        private const string TemplateName = "TemplateDanhMucSoDangKyCaBiet";
        private const string AuthorField = "100a";
        private const string PublicationPlaceField = "260a";
        private const string PublicationYearField = "260c";

        private readonly IVariantReportDataService _reportDataService;

        public VariantCatalogReportService(IVariantReportDataService reportDataService)
        {
            _reportDataService = reportDataService;
        }

        public async Task<MemoryStream> ExportFileExcelVariantCatalogAsync(
            System.Guid applicationId,
            DanhMucSoDangKyCaBietQueryModel queryModel)
        {
            // The full list is awaited first because the worksheet callback below is synchronous
            // and only receives finished rows.
            var records = await GetListVariantCatalogAsync(applicationId, queryModel);

            return LibraryReportExcelHelper.Export(TemplateName, worksheet =>
            {
                BuildWorksheetExcelVariantCatalog(worksheet, records);
            });
        }

        private async Task<List<DanhMucSoDangKyCaBietResponseModel>> GetListVariantCatalogAsync(
            System.Guid applicationId,
            DanhMucSoDangKyCaBietQueryModel queryModel)
        {
            var records = new List<DanhMucSoDangKyCaBietResponseModel>();

            // One row is added per yielded pair, so a parent with several variants appears once
            // per variant, repeating its bibliographic columns.
            await foreach (var (variant, parent) in _reportDataService.ReadAsync(
                applicationId,
                BuildVariantCatalogFilters(queryModel),
                queryModel.ArchiveTypeId))
            {
                records.Add(MapVariantCatalogRow(variant, parent));
            }

            return records;
        }

        private static QueryFilter BuildVariantCatalogFilters(DanhMucSoDangKyCaBietQueryModel queryModel)
        {
            var conditions = new List<FilterCondition>();
            LibraryReportFilterHelper.AddEqualCondition(conditions, "DepartmentGroup", queryModel.LibraryId?.ToString());
            LibraryReportFilterHelper.AddEqualCondition(conditions, "952b", queryModel.WarehouseId?.ToString());
            LibraryReportFilterHelper.AddDateRangeCondition(conditions, "952d", queryModel.CatalogingDateFrom, queryModel.CatalogingDateTo);
            LibraryReportFilterHelper.AddRegistrationCodeCondition(conditions, queryModel.MfnFrom, queryModel.MfnTo);

            // Returns null rather than an empty filter when no helper added a condition.
            return conditions.Count == 0
                ? null
                : new QueryFilter { CombineOperator = LogicalOperator.AND, Conditions = conditions };
        }

        /// <summary>
        /// Pairs the copy's own code with the parent's metadata. Mfn takes the parent's BibIndex
        /// metadata value when a field of that name exists and falls back to parent.Code only when
        /// it is absent; the title uses parent.Name unless it is null, then content field 245a.
        /// </summary>
        private static DanhMucSoDangKyCaBietResponseModel MapVariantCatalogRow(
            Business.Node.Variant.Models.VariantResponseModel variant,
            NodeEntity parent)
        {
            return new DanhMucSoDangKyCaBietResponseModel
            {
                Mfn = parent.MetadataObj?.Any(field => field.FieldName == "BibIndex") == true
                    ? MetadataFieldHelper.GetMetaDataFieldValue(parent.MetadataObj, "BibIndex")
                    : parent.Code,
                IndividualRegistrationNumber = variant.Code,
                DocumentTitle = parent.Name ?? MetadataFieldHelper.GetMetaDataFieldValue(parent.MetadataContentObj, "245a"),
                AuthorName = MetadataFieldHelper.GetMetaDataFieldValue(parent.MetadataContentObj, AuthorField),
                PublicationPlace = MetadataFieldHelper.GetMetaDataFieldValue(parent.MetadataContentObj, PublicationPlaceField),
                PublicationYear = MetadataFieldHelper.GetMetaDataFieldValue(parent.MetadataContentObj, PublicationYearField),
                Classification = MetadataFieldHelper.GetMetaDataFieldValue(parent.MetadataContentObj, "082a"),
                Price = MetadataFieldHelper.GetMetaDataFieldValue(parent.MetadataContentObj, "020c"),
            };
        }

        /// <summary>
        /// Writes records from row 3 downward, copying each column's style from row 3 so every data
        /// row looks like the template's first data row.
        /// </summary>
        private static void BuildWorksheetExcelVariantCatalog(IWorksheet worksheet, IReadOnlyList<DanhMucSoDangKyCaBietResponseModel> records)
        {
            const int TemplateFirstRow = 3;
            const int TemplateLastRowCapacity = 1001;
            const int ColumnCount = 12;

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
                worksheet.Range[row, 3].Text = data.IndividualRegistrationNumber ?? string.Empty;
                worksheet.Range[row, 4].Text = data.DocumentTitle ?? string.Empty;
                worksheet.Range[row, 5].Text = data.AuthorName ?? string.Empty;
                worksheet.Range[row, 6].Text = data.PublicationPlace ?? string.Empty;
                worksheet.Range[row, 7].Text = data.PublicationYear ?? string.Empty;
                worksheet.Range[row, 8].Text = data.Classification ?? string.Empty;
                worksheet.Range[row, 9].Text = data.Price ?? string.Empty;
                // Columns 10 to 12 receive no data and are set to empty text.
                worksheet.Range[row, 10, row, ColumnCount].Text = string.Empty;
            }

            // First row after the data; template rows from here to row 1001 are deleted. With 5
            // records the data fills rows 3 to 7, so 994 rows from row 8 go; with no records all
            // 999 rows from row 3 go; with 999 or more records nothing is deleted.
            var dataLastRowNumber = TemplateFirstRow + records.Count;
            if (dataLastRowNumber <= TemplateLastRowCapacity)
            {
                worksheet.DeleteRow(
                    dataLastRowNumber,
                    TemplateLastRowCapacity - dataLastRowNumber + 1);
            }

            // Skipped when empty, since the range would end on row 2, above its start.
            if (records.Count > 0)
            {
                worksheet.Range[$"A{TemplateFirstRow}:L{TemplateFirstRow + records.Count - 1}"].AutofitRows();
            }
        }
    }
}
