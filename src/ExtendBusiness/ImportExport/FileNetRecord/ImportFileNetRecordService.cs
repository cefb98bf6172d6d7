/*
 * Imports collection records from the first worksheet of an uploaded Excel file, and exports
 * library records as printable Excel cards built from a template. The import checks each data row,
 * turns the archive-type and fond text into category aliases, builds a node with metadata fields,
 * and then saves all built nodes in one call. The export gets nodes from the search service,
 * copies the template to a working file with a unique name, and writes one card block per node
 * through a virtual layout method that a subclass can override. Both paths delete their working
 * file in a finally block.
 */
using GALREVAN.Metadata.Common;
using GALREVAN.Metadata.Models;
using GALREVAN.Metadata.Models.Dictionary;
using GALREVAN.BaseCategory.Business;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities.Enums;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Identity.Business;
using GALREVAN.QRService.ExtendBusiness;
using GALREVAN.SLibrary.Business.SearchServices;
using GALREVAN.SLibrary.ExcelFlow.Business;
using GALREVAN.SLibrary.ExcelFlow.Business.Constants;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.Marc;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.Model;
using GALREVAN.SLibrary.ExtendBusiness.NodeManagementExtended;
using GALREVAN.FileManagementService.Models;
using GALREVAN.SLibraryFileIntegration.Bussiness.SearchService;
using GALREVAN.SWarehouse.Business;
using GALREVAN.SWarehouse.Entities;
using Syncfusion.XlsIO;
using Syncfusion.XlsIO.Interfaces;
using System.Data;
using System.Globalization;
using System.IO;
using Color = System.Drawing.Color;


namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.FileNetRecord
{
    public class ImportFileNetRecordService : IImportFileNetRecordService
    {
        /// <summary>
        /// Saves the nodes built by the import in one batch.
        /// </summary>
        private readonly INodeService _nodeService;
        /// <summary>
        /// Looks up the archive-type and fond categories by alias during the import.
        /// </summary>
        private readonly IBaseCategoryService _baseCategoryService;
        /// <summary>
        /// Supplies the nodes that the export lays out.
        /// </summary>
        private readonly ILibrarySearchService _librarySearchService;



        public ImportFileNetRecordService(INodeService nodeService,
        IBaseCategoryService baseCategoryService,
        ILibrarySearchService librarySearchService)
        {
            _nodeService = nodeService;
            _baseCategoryService = baseCategoryService;
            _librarySearchService = librarySearchService;
        }

        /// <summary>
        /// Returns the number of nodes saved. It returns -1 as soon as a data row has an empty
        /// required cell, and then nothing is saved. Data starts at row 2, so row 1 is treated as a
        /// header; a header plus three filled rows gives rows 2 to 4, three nodes and a result of
        /// 3. Any exception, including a bad date or a failed save, is rethrown as an
        /// ArgumentException that carries the original as its inner exception.
        /// </summary>
        public async Task<int> ImportFileNetRecordFile(Guid applicationId, FileNetRecordRequestModel model, RequestUser actor)
        {
            var fullPath = ExcelHelper.GetPathByFile(model.File);
            ExcelFileHandler? handler = null;
            try
            {
                handler = new ExcelFileHandler(fullPath, model.File);
                handler.DefaultConfigureExcel();
                var worksheet = handler.GetWorksheet(0);
                // This count of non-blank rows is used as the last row index, so data rows must
                // follow the header without blank rows between them.
                var totalRow = worksheet.Range.Rows.Count(x => !x.IsBlank);
                var fileNetRecordColections = new List<NodeEntity>();
                for (var row = 2; row < totalRow + 1; row++)
                {
                    // Columns 1 to 7 are required except column 5, which feeds the node Code and
                    // may be empty. Column 4 is only checked for presence.
                    for (var col = 1; col <= 7; col++)
                    {
                        if (col == 5) continue;
                        if (string.IsNullOrEmpty(worksheet.Range[row, col].Text))
                        {
                            return -1;
                        }

                    }
                    // Text that getAliasFileNetRecord does not recognise becomes an empty alias,
                    // and that empty alias is still passed to the lookup.
                    var archiveType = await _baseCategoryService.FindByAliasAsync(applicationId, "filenet-archive-type", getAliasFileNetRecord(worksheet[row, 2].Text));
                    var fond = await _baseCategoryService.FindByAliasAsync(applicationId, "filenet-archival-fond", getAliasFileNetRecord(worksheet[row, 3].Text));

                    var fileNetRecordCollection = BuildFileNetRecordColection(applicationId, worksheet.Range, row, archiveType, fond);
                    fileNetRecordColections.Add(fileNetRecordCollection);
                }
                // Every row is checked and built before this single save, so a -1 return or an
                // earlier exception leaves nothing stored.
                await _nodeService.SaveAsync(applicationId, fileNetRecordColections, actor);
                return await Task.FromResult(fileNetRecordColections.Count);
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                handler?.Dispose();
                // Runs on success, on the -1 return and on exceptions, after the handler has been
                // disposed.
                File.Delete(fullPath);
            }
        }

        /// <summary>
        /// Maps the exact cell text of the archive-type and fond columns to a category alias.
        /// Matching is ordinal and case-sensitive, so text with extra spaces or different casing
        /// falls to the default and returns an empty string. Both columns use the same table.
        /// </summary>
        private string getAliasFileNetRecord(string fileNetRecord)
        {
            switch (fileNetRecord)
            {
                case "Sách":
                    return "SYSTEM_ID_01";   // Sách
                case "Báo, tạp chí":
                    return "SYSTEM_ID_02";   // Báo, tạp chí
                case "Bài trích":
                    return "SYSTEM_ID_03";   // Bài trích
                case "Sách tập":
                    return "SYSTEM_ID_04";   // Sách tập
                case "Luận án":
                    return "SYSTEM_ID_05";   // Luận án
                case "Sách đơn":
                    return "SYSTEM_ID_06";   // Sách đơn
                case "Sách bộ":
                    return "SYSTEM_ID_07";   // Sách bộ
                case "THƯ VIỆN SỐ":
                    return "PLT01";
                default:
                    return "";   // không xác định
            }
        }
        // Map status trong excel filenet record

        public StatusEnum GetStatusFilenetRecord(string statusName) => statusName switch
        {
            "Chờ tiếp nhận" => StatusEnum.Pending,
            "Đang tiếp nhận" => StatusEnum.AwaitApproval,
            "Đã tiếp nhận" => StatusEnum.Approved,
            _ => StatusEnum.Pending
        };

        /// <summary>
        /// Builds one unsaved node from a sheet row. The metadata carries the fond's Name, Id and
        /// Code and the archive type's Id. ArchiveTypeName, however, comes from the cell text in
        /// column 2, not from the category. Each metadata field gets a new Guid.
        /// </summary>
        private NodeEntity BuildFileNetRecordColection(
            Guid applicationId,
            IRange range,
            int row,
            GALREVAN.BaseService.Entities.BaseCategoryEntity archiveType,
            GALREVAN.BaseService.Entities.BaseCategoryEntity libraryType)
        {
            var item = new NodeEntity();

            item.MetadataObj = new List<MetaField>
            {
                new()
                {
                    FieldName = "FondName",
                    FieldValues = libraryType.Name,
                    Id = Guid.NewGuid()
                },
                new()
                {
                    FieldName = "FondId",
                    FieldValues = libraryType.Id.ToString(),
                    Id = Guid.NewGuid()
                },
                new MetaField
                {
                    FieldName = "FondCode",
                    FieldValues = libraryType.Code,
                    Id = Guid.NewGuid()
                },
                new MetaField
                {
                    FieldName = "ArchiveTypeId",
                    FieldValues = archiveType.Id.ToString(),
                    Id = Guid.NewGuid()
                },
                new MetaField
                {
                    FieldName = "ArchiveTypeName",
                    FieldValues = range[row,2].Text,
                    Id = Guid.NewGuid()
                },
            };
            item.Name = range[row, 1].Text;
            item.Code = range[row, 5].Text;
            item.Type = "filenet-record-collection";
            // Parses the cell's displayed text with the day/month/four-digit-year pattern and the
            // invariant culture. A cell shown in any other form throws, which aborts the whole
            // import.
            item.CreatedOnDate = DateTime.ParseExact(range[row, 6].Text, "dd/MM/yyyy", CultureInfo.InvariantCulture);
            // Status text outside the three known names falls back to Pending.
            item.StatusObj = GetStatusFilenetRecord(range[row, 7].Text);
            return item;
        }
        /// <summary>
        /// Returns the card workbook as a MemoryStream. Without ListIds, the search asks for page 1
        /// with a page size of 999. With ListIds, it keeps the caller's page size and then keeps
        /// only nodes whose id text is contained in some ListIds entry. These settings are written
        /// into queryModel itself, so the caller sees the changed values.
        /// </summary>
        public virtual async Task<MemoryStream> ExportFilePhichOfFileNetRecord(Guid applicationId, NodeImportFilePhichModel queryModel, RequestUser actor)
        {
            var templateFile = Path.Combine(ExcelFlowConstants.FolderPath, "TemplatePhich.xlsx");
            var virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, $"Virtual_{Guid.NewGuid()}_TemplatePhich.xlsx");

            var hasListIds = queryModel.ListIds != null && queryModel.ListIds.Any();
            queryModel.CurrentPage = 1;
            queryModel.PageSize = hasListIds ? queryModel.PageSize : 999;


            var nodes = (await _librarySearchService.FilterAsync(applicationId, queryModel, false)).Content.ToList();
            // This check runs before the ListIds narrowing and outside the try, so the exception
            // is not wrapped. If the narrowing removes every node, a workbook with no cards is
            // still returned.
            if (nodes == null || !nodes.Any())
            {
                throw new ArgumentException("Not Found");
            }

            if (hasListIds)
            {
                nodes = nodes
                    .Where(node => queryModel.ListIds.Any(ids => ids.Contains(node.Id.ToString())))
                    .ToList();
            }

            ExcelFileHandler? handler = null;
            try
            {
                // Thực hiện copy file cũ
                File.Copy(templateFile, virtualFile, true);

                // Works on a copy so the template itself is never changed; each call's copy has a
                // name of its own and is deleted in the finally block.
                handler = new(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();
                MapDataFilePhichOfFileNetRecord(handler, nodes);
                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                handler?.Dispose();
                File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// Writes one four-row block per node, starting at row 1. Row r gets the field 852j text in
        /// A and the description in C. Rows r+1 and r+2 merge C:E for fields 082a and 082b, and row
        /// r+3 stays empty. With two nodes, the blocks start at rows 1 and 5.
        /// </summary>
        protected virtual void MapDataFilePhichOfFileNetRecord(ExcelFileHandler handler, List<NodeFullResponseModel> nodes)
        {
            IWorksheet worksheet = handler.GetWorksheet(0);
            handler.CreateStyleTableRowCenter();
            handler.CreateStyleTableRowLeft();

            var currentRow = 1;

            foreach (var node in nodes)
            {
                var text852j = ExcelHelper.GetFieldValue(node.MetadataContentObj, "852j")?.Trim();
                if (!string.IsNullOrEmpty(text852j))
                {
                    // Splits on semicolons and commas, trims each piece and drops empty ones, so
                    // "A; B,,C" becomes the three lines A, B and C.
                    var parts = text852j.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                                        .Select(s => s.Trim());
                    text852j = string.Join("\n", parts);
                }

                // Xử lý phần mô tả đơn vị (tên tổ chức)
                var fieldNames = new[] { "100a", "110a", "110b" };
                // The whole organisation part, including this leading newline, is upper-cased when
                // it is joined below. Cell C therefore opens with a line break, then the
                // upper-case organisation, then the indented description.
                var textOrg = Environment.NewLine + BuildDescription(node, fieldNames);

                // Xử lý phần mô tả sách
                var descriptionFieldNames = new[]
                {
                "245a", "245b", "246a", "245c", "250a", "260a", "260b", "260c", "300a", "300c", "245n", "245p", "300e", "490a"
                };
                var bookDescriptionText = BuildDescription(node, descriptionFieldNames);

                // Ghép phần text vào cột C với đoạn in hoa cho textOrg
                var textCol = $"{textOrg.ToUpper()}\n     {bookDescriptionText}";

                // Ghi giá trị nguyên vào cột A, B và C (các giá trị sẽ được kích hoạt wrap text tự động)
                worksheet.Range[$"A{currentRow}"].Text = text852j;
                worksheet.Range[$"A{currentRow}"].CellStyle.Font.Size = 14;
                worksheet.Range[$"A{currentRow}"].CellStyle.Font.FontName = "Times New Roman";
                // Row height and column width set through one cell apply to the whole row or
                // column, so each node sets the same sizes again.
                worksheet.Range[$"A{currentRow}"].RowHeight = 215.4;
                worksheet.Range[$"A{currentRow}"].ColumnWidth = 13.22;
                worksheet.Range[$"A{currentRow}"].VerticalAlignment = ExcelVAlign.VAlignTop;

                // Column B gets only a width and no text, which leaves a narrow gap between A and
                // C.
                worksheet.Range[$"B{currentRow}"].ColumnWidth = 2.89;

                worksheet.Range[$"C{currentRow}"].Text = textCol;
                worksheet.Range[$"C{currentRow}"].CellStyle.Font.Size = 14;
                worksheet.Range[$"C{currentRow}"].CellStyle.Font.FontName = "Times New Roman";
                worksheet.Range[$"C{currentRow}"].RowHeight = 215.4;
                worksheet.Range[$"C{currentRow}"].ColumnWidth = 43.89;
                worksheet.Range[$"C{currentRow}"].VerticalAlignment = ExcelVAlign.VAlignTop;

                // Dòng thứ hai: merge vùng C:E (từ row+1 đến row+1)
                worksheet.Range[$"C{currentRow + 1}:E{currentRow + 1}"].Merge();
                worksheet.Range[$"C{currentRow + 1}"].Text = ExcelHelper.GetFieldValue(node.MetadataContentObj, "082a") ?? string.Empty;
                worksheet.Range[$"C{currentRow + 1}"].CellStyle.Font.Size = 14;
                worksheet.Range[$"C{currentRow + 1}"].CellStyle.Font.Bold = true;
                worksheet.Range[$"C{currentRow + 1}"].CellStyle.Font.FontName = "Times New Roman";
                worksheet.Range[$"C{currentRow + 1}"].CellStyle.Font.Underline = ExcelUnderline.Single;
                worksheet.Range[$"C{currentRow + 1}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
                worksheet.Range[$"C{currentRow + 1}"].CellStyle.VerticalAlignment = ExcelVAlign.VAlignCenter;


                // Dòng thứ ba: merge vùng C:E (từ row+2 đến row+2)
                worksheet.Range[$"C{currentRow + 2}:E{currentRow + 2}"].Merge();
                worksheet.Range[$"C{currentRow + 2}"].Text = ExcelHelper.GetFieldValue(node.MetadataContentObj, "082b") ?? string.Empty;
                worksheet.Range[$"C{currentRow + 2}"].CellStyle.Font.Size = 14;
                worksheet.Range[$"C{currentRow + 2}"].CellStyle.Font.Bold = true;
                worksheet.Range[$"C{currentRow + 2}"].CellStyle.Font.FontName = "Times New Roman";
                worksheet.Range[$"C{currentRow + 2}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
                worksheet.Range[$"C{currentRow + 2}"].CellStyle.VerticalAlignment = ExcelVAlign.VAlignCenter;

                // Nhảy sang block mới
                currentRow += 4;
            }
        }



        /// <summary>
        /// Joins the non-empty values of the listed fields in the order given. Only the first
        /// metadata entry for each name is used, and missing or empty fields are skipped. The first
        /// value adds its value and suffix but not its prefix; each later value adds prefix, value
        /// and suffix with spaces between them. For 245a "Title" with suffix ":" and then 245b
        /// "Sub" with no prefix and suffix "/", the result is "Title : Sub /". The method returns
        /// "" when nothing matches.
        /// </summary>
        public string BuildDescription(NodeFullResponseModel node, string[] fieldNames)
        {
            string description = "";
            bool hasDescription = false;
            foreach (var fieldName in fieldNames)
            {
                var metaField = node.MetadataContentObj.FirstOrDefault(x => x.FieldName == fieldName);
                if (metaField != null)
                {
                    var fieldValue = metaField.FieldValues;
                    var suffix = metaField.SuffixValue;
                    var prefix = metaField.PrefixValue;
                    if (!string.IsNullOrEmpty(fieldValue))
                    {
                        if (!hasDescription)
                        {
                            description += fieldValue + " " + suffix;
                            hasDescription = true;
                        }
                        else
                        {
                            description += $"{prefix} {fieldValue} {suffix}";
                        }
                    }
                }
            }
            return description.Trim();
        }



    }
}
