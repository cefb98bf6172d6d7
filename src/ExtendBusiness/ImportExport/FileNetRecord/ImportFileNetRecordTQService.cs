/*
 * Keeps the base import and description logic but prints cards on B5 portrait pages, with dashed
 * cut lines between the cards. Its export override repeats the base steps: searching, narrowing by
 * ListIds, copying the template and cleaning up. Its layout override is the method that the
 * virtual call in that export runs.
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
using System.IO;
using Color = System.Drawing.Color;


namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.FileNetRecord
{
    public class ImportFileNetRecordTQService : ImportFileNetRecordService
    {
        /// <summary>
        /// The base class keeps its copies of these services private, so this class stores the same
        /// injected services again.
        /// </summary>
        private readonly INodeService _nodeService;
        private readonly IBaseCategoryService _baseCategoryService;
        private readonly ILibrarySearchService _librarySearchService;

        public ImportFileNetRecordTQService(INodeService nodeService, IBaseCategoryService baseCategoryService, ILibrarySearchService librarySearchService) : base(nodeService, baseCategoryService, librarySearchService)
        {
            _nodeService = nodeService;
            _baseCategoryService = baseCategoryService;
            _librarySearchService = librarySearchService;
        }

        /// <summary>
        /// Same contract as the base export. It uses page 1 with size 999 when no ListIds are
        /// given, changes queryModel in place, and throws "Not Found" unwrapped before the
        /// narrowing. Other failures are wrapped in ArgumentException, and the working copy is
        /// deleted in finally.
        /// </summary>
        public override async Task<MemoryStream> ExportFilePhichOfFileNetRecord(Guid applicationId, NodeImportFilePhichModel queryModel, RequestUser actor)
        {
            var templateFile = Path.Combine(ExcelFlowConstants.FolderPath, "TemplatePhich.xlsx");
            var virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, $"Virtual_{Guid.NewGuid()}_TemplatePhich.xlsx");

            var hasListIds = queryModel.ListIds != null && queryModel.ListIds.Any();
            queryModel.CurrentPage = 1;
            queryModel.PageSize = hasListIds ? queryModel.PageSize : 999;


            var nodes = (await _librarySearchService.FilterAsync(applicationId, queryModel, false)).Content.ToList();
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

                handler = new(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();
                // Runs the layout override below, so this export always produces the B5 card
                // layout.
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
        /// Writes a dashed line at row 1. Then each node takes six rows: a blank row, a main row
        /// with field 852j in A and the description in B, merged B:E rows for 082a and 082b,
        /// another blank row, and a closing dashed line. Following the counter, the first node's
        /// main row is 3 and its dashed line is row 7; the second node's main row is 9 and its
        /// dashed line is row 13.
        /// </summary>
        protected override void MapDataFilePhichOfFileNetRecord(ExcelFileHandler handler, List<NodeFullResponseModel> nodes)
        {
            IWorksheet worksheet = handler.GetWorksheet(0);
            worksheet.PageSetup.PaperSize = ExcelPaperSize.PaperB5;

            // Thiết lập hướng trang là Portrait (dọc)
            worksheet.PageSetup.Orientation = ExcelPageOrientation.Portrait;
            // Thiết lập lề trang
            worksheet.PageSetup.LeftMargin = 0;
            worksheet.PageSetup.RightMargin = 0;
            worksheet.PageSetup.TopMargin = 0.05;
            worksheet.PageSetup.BottomMargin = 0.50;

            // With one page wide and a height of 0, scaling is limited by width only, and the
            // number of pages down is not limited.
            worksheet.PageSetup.FitToPagesWide = 1;
            worksheet.PageSetup.FitToPagesTall = 0;

            // Đặt kiểu in nội dung phù hợp
            worksheet.PageSetup.CenterHorizontally = false;
            worksheet.PageSetup.CenterVertically = false;

            handler.CreateStyleTableRowCenter();
            handler.CreateStyleTableRowLeft();

            var currentRow = 1;
            bool isFirst = true;
            foreach (var node in nodes)
            {
                // The dashed line above the first card is written only once. Each later card uses
                // the closing line of the card before it.
                if (isFirst)
                {
                    worksheet.Range["A" + currentRow + ":E" + currentRow].Merge();
                    worksheet.Range["A" + currentRow].Text = "- - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -";
                    worksheet.Range["A" + currentRow].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
                    worksheet.Range["A" + currentRow].CellStyle.Font.FontName = "Times New Roman";
                    worksheet.Range["A" + currentRow].CellStyle.Font.Size = 12;

                    currentRow += 1;
                    isFirst = false;
                }
                // Leaves one empty row between a dashed line and the card below it.
                currentRow += 1;
                var text852j = ExcelHelper.GetFieldValue(node.MetadataContentObj, "852j")?.Trim();
                if (!string.IsNullOrEmpty(text852j))
                {
                    var parts = text852j.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                                        .Select(s => s.Trim());
                    text852j = string.Join("\n", parts);
                }

                // Xử lý phần mô tả đơn vị (tên tổ chức)
                var fieldNames = new[] { "100a", "110a", "110b" };
                // Two non-breaking spaces after the newline indent the organisation line; ToUpper
                // leaves them unchanged.
                var textOrg = Environment.NewLine + "\u00A0\u00A0" + BuildDescription(node, fieldNames);

                // Xử lý phần mô tả sách
                var descriptionFieldNames = new[]
                {
                "245a", "245b", "246a", "245c", "250a", "260a", "260b", "260c", "300a", "300c", "245n", "245p", "300e", "490a"
                };
                var bookDescriptionText = BuildDescription(node, descriptionFieldNames);

                // Ghép phần text vào cột B với đoạn in hoa cho textOrg
                var textCol = $"{textOrg.ToUpper()}\n     {bookDescriptionText}";

                // Ghi giá trị nguyên vào cột A và B (các giá trị sẽ được kích hoạt wrap text tự động)
                worksheet.Range["A" + currentRow].Text = text852j;
                worksheet.Range["A" + currentRow].CellStyle.Font.Size = 14;
                worksheet.Range["A" + currentRow].CellStyle.Font.FontName = "Times New Roman";
                // Row height here is 140 instead of the base layout's 215.4, and column A is
                // centred vertically instead of top-aligned.
                worksheet.Range["A" + currentRow].RowHeight = 140;
                worksheet.Range["A" + currentRow].ColumnWidth = 13.5;
                worksheet.Range["A" + currentRow].CellStyle.VerticalAlignment = ExcelVAlign.VAlignCenter;

                // Column B holds the text that the base layout puts in column C. No vertical
                // alignment is set on it here.
                worksheet.Range["B" + currentRow].Text = textCol;
                worksheet.Range["B" + currentRow].CellStyle.Font.Size = 14;
                worksheet.Range["B" + currentRow].CellStyle.Font.FontName = "Times New Roman";
                worksheet.Range["B" + currentRow].RowHeight = 140;
                worksheet.Range["B" + currentRow].ColumnWidth = 43.89;


                // Dòng thứ hai: merge vùng B:E (từ row+1 đến row+1)
                worksheet.Range["B" + (currentRow + 1) + ":E" + (currentRow + 1)].Merge();
                worksheet.Range["B" + (currentRow + 1)].Text = ExcelHelper.GetFieldValue(node.MetadataContentObj, "082a") ?? string.Empty;
                worksheet.Range["B" + (currentRow + 1)].CellStyle.Font.Size = 14;
                worksheet.Range["B" + (currentRow + 1)].CellStyle.Font.Bold = true;
                worksheet.Range["B" + (currentRow + 1)].CellStyle.Font.FontName = "Times New Roman";
                worksheet.Range["B" + (currentRow + 1)].CellStyle.Font.Underline = ExcelUnderline.Single;
                worksheet.Range["B" + (currentRow + 1)].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;

                // Dòng thứ ba: merge vùng B:E (từ row+2 đến row+2)
                worksheet.Range["B" + (currentRow + 2) + ":E" + (currentRow + 2)].Merge();
                worksheet.Range["B" + (currentRow + 2)].Text = ExcelHelper.GetFieldValue(node.MetadataContentObj, "082b") ?? string.Empty;
                worksheet.Range["B" + (currentRow + 2)].CellStyle.Font.Size = 14;
                worksheet.Range["B" + (currentRow + 2)].CellStyle.Font.Bold = true;
                worksheet.Range["B" + (currentRow + 2)].CellStyle.Font.FontName = "Times New Roman";
                worksheet.Range["B" + (currentRow + 2)].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;

                // Nhảy sang block mới
                currentRow += 1;

                // Kẻ viền ngang nét đứt
                currentRow += 3;
                worksheet.Range["A" + currentRow + ":E" + currentRow].Merge();
                worksheet.Range["A" + currentRow].Text = "- - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -";
                worksheet.Range["A" + currentRow].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
                worksheet.Range["A" + currentRow].CellStyle.Font.FontName = "Times New Roman";
                worksheet.Range["A" + currentRow].CellStyle.Font.Size = 12;

                // Moves past the dashed line, so the next node's +1 leaves one blank row before
                // its main row.
                currentRow += 1;
            }
        }
    }
}
