/*
 * Exports contract records either as a spreadsheet or as a Word document. Both public methods
 * fetch one page of up to 999 nodes through the injected node service. If the service returns no
 * content, they return the template read through ExcelHepler.GetFileTemplate. Otherwise they copy
 * the template to a uniquely named working file, fill it, return it as a memory stream and then
 * delete the working file. Each node becomes one row. Its guarantee and contract columns are built
 * from named metadata fields, joined into multi-line cell text.
 */
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.SLibrary.ExcelFlow.Business.Constants;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.Contract;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.XlsIO;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Contract
{
    public class LibraryContract : ILibraryContract
    {
        /// <summary>
        /// Source of the node list for both exports; set once in the constructor and only read
        /// afterwards.
        /// </summary>
        private readonly INodeService _nodeService;
        public LibraryContract(INodeService nodeService)
        {
            _nodeService = nodeService;
        }
        /// <summary>
        /// Xuất file hợp đồng
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="nodoQueryModel"></param>
        /// <returns></returns>
        public async Task<MemoryStream> GetFileExcelContract(Guid applicationId, NodeQueryModel nodoQueryModel)
        {
            string templateFile = Path.Combine(ExcelFlowConstants.FolderPath, "TemplateContract.xlsx");
            // The Guid in the name gives every call its own working copy, so concurrent exports
            // never write to the same file.
            string virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, $"Virtual_{Guid.NewGuid()}_TemplateContract.xlsx");

            // The caller's query model is changed in place: paging is forced to page 1 with 999
            // items, so at most 999 matching nodes reach the sheet.
            nodoQueryModel.CurrentPage = 1;
            nodoQueryModel.PageSize = 999;
            var result = await _nodeService.GetAllAsync(applicationId, nodoQueryModel);
            // Only a null Content takes the template path; an empty list still goes through the
            // copy and produces a sheet with no data rows.
            if (result.Content == null)
            {
                return await ExcelHepler.GetFileTemplate(ExcelFlowConstants.FolderPath, "TemplateContract.xlsx");
            }

            ExcelFileHandler? handler = null;
            try
            {
                // The working copy keeps the shared template untouched. Each export copies to a
                // file name of its own, so two exports running at once do not meet.
                File.Copy(templateFile, virtualFile);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                // Default configuration is applied before the worksheet is read, so the rows
                // written below are formatted on top of it.
                handler.DefaultConfigureExcel();
                IWorksheet workSheet = handler.GetWorksheet(0);

                // The rows must be filled before SaveMemoryStream, which captures the workbook as
                // it stands at that moment.
                await BuildWorkSheetExcelContract(applicationId, handler, workSheet, result.Content.ToList());

                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Any failure, from a missing template to a write error, reaches the caller as an
                // ArgumentException carrying the original message and inner exception; the finally
                // block still runs first.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                // The handler stays null when the copy or the handler constructor fails, and the
                // null-conditional call avoids a second exception hiding the first. File.Delete
                // does not throw for a file that was never created.
                handler?.Dispose();
                // Runs after the handler is disposed so the file is no longer held open; it
                // deletes only this export's own working copy.
                File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// Writes one row per node, starting at row 3, and leaves rows 1 and 2 as the template has
        /// them. The Code goes in column A, centred, and the guarantee and contract texts go in
        /// columns B and C, left-aligned. For example, the third node lands in A5, B5 and C5.
        /// </summary>
        private async Task BuildWorkSheetExcelContract(Guid applicationId, ExcelFileHandler handler, IWorksheet workSheet, List<GALREVAN.FileManagementService.Entities.NodeEntity> nodes)
        {
            // Both styles are created once and shared by every row instead of being made per cell.
            IStyle styleCell = handler.CreateStyleTableRowCenter();
            IStyle styleCellLeft = handler.CreateStyleTableRowLeft();

            int startRow = 3;

            foreach (var item in nodes)
            {
                // tạo cột thông tin bảo lãnh
                List<string> guarantee = new List<string>()
                {
                    $"Hình thức: {item?.MetadataObj?.FirstOrDefault(x => x.FieldName == "TypeGuarantee")?.FieldValues}",
                    $"Ngân hàng bảo lãnh: {item?.MetadataObj?.FirstOrDefault(x => x.FieldName == "BankGuarantee")?.FieldValues}",
                    $"Số chứng thư bảo lãnh: {item?.MetadataObj?.FirstOrDefault(x => x.FieldName == "CertificateGuarantee")?.FieldValues}",
                    $"Ngày hết hạn chứng thư: {item?.MetadataObj?.FirstOrDefault(x => x.FieldName == "DateGuarantee")?.FieldValues}",
                    $"Tỉ lệ: {item?.MetadataObj?.FirstOrDefault(x => x.FieldName == "PercenGuarantee")?.FieldValues}",
                    $"Số tiền: {item?.MetadataObj?.FirstOrDefault(x => x.FieldName == "CashGuarantee")?.FieldValues}",
                };

                // tạo cột thông tin hợp đồng
                List<string> composition = new List<string>()
                {
                     $"Hình thức hợp đồng: {item?.MetadataObj?.FirstOrDefault(x => x.FieldName == "TypeContract")?.FieldValues}",
                    $"Ngân hàng hợp đồng: {item?.MetadataObj?.FirstOrDefault(x => x.FieldName == "BankContract")?.FieldValues}",
                    $"Số chứng thư hợp đồng: {item?.MetadataObj?.FirstOrDefault(x => x.FieldName == "CertificateContract")?.FieldValues}",
                    $"Ngày hết hạn hợp đồng: {item?.MetadataObj?.FirstOrDefault(x => x.FieldName == "DateContract")?.FieldValues}",
                    $"Tỉ lệ hợp đồng: {item?.MetadataObj?.FirstOrDefault(x => x.FieldName == "PercenContract")?.FieldValues}",
                    $"Số tiền hợp đồng: {item?.MetadataObj?.FirstOrDefault(x => x.FieldName == "CashContract")?.FieldValues}",
                };

                // The six labelled lines are joined with newlines into one string, so each column
                // holds a single multi-line cell. A field that is absent interpolates as empty,
                // leaving only its label, such as "Số tiền: ".
                List<string> guaranteeCell = [string.Join("\n", guarantee)];
                List<string> contractCell = [string.Join("\n", composition)];

                // gán giá trị ghi file
                workSheet.Range[$"A{startRow}"].Text = $"{item.Code}";
                workSheet.Range[$"A{startRow}"].CellStyle = styleCell;
                workSheet.Range[$"B{startRow}"].Text = ExcelHelper.AppendString(guaranteeCell);
                workSheet.Range[$"B{startRow}"].CellStyle = styleCellLeft;
                workSheet.Range[$"C{startRow}"].Text = ExcelHelper.AppendString(contractCell);
                workSheet.Range[$"C{startRow}"].CellStyle = styleCellLeft;

                // Advancing the row after writing keeps nodes in the order the service returned
                // them.
                startRow++;
            }
        }

        /// <summary>
        /// Xuất file hợp đồng ra file word
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="nodoQueryModel"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public async Task<MemoryStream> GetFileWordContract(Guid applicationId, NodeQueryModel nodoQueryModel)
        {
            string templateFile = Path.Combine(ExcelFlowConstants.FolderPath, "TemplateContract.docx");
            // As in the spreadsheet export, the Guid keeps each working copy distinct.
            string virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, $"Virtual_{Guid.NewGuid()}_TemplateContract.docx");

            // Same paging override as the spreadsheet export: page 1, at most 999 nodes, written
            // into the caller's model.
            nodoQueryModel.CurrentPage = 1;
            nodoQueryModel.PageSize = 999;
            var result = await _nodeService.GetAllAsync(applicationId, nodoQueryModel);
            if (result.Content == null)
            {
                return await ExcelHepler.GetFileTemplate(ExcelFlowConstants.FolderPath, "TemplateContract.docx");
            }

            WordFileHandler? handler = null;
            try
            {
                // Unlike the spreadsheet export, this copy overwrites; each export still works on a
                // file name of its own.
                File.Copy(templateFile, virtualFile, true);
                // The handler opens the working copy, never the shared template, so the shared
                // file is never modified.
                handler = new WordFileHandler(virtualFile, FileMode.Open);

               // The document is rebuilt entirely inside this call before it is saved into the
               // stream below.
               await BuildWorkSheetWordContract(handler, result.Content.ToList());

                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Failures are wrapped the same way as in the spreadsheet export, and the working
                // copy is still removed in finally.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                handler?.Dispose();
                File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// Replaces the template's first section with a new section holding a three-column table: a
        /// title row, a header row, then one row per node. Any later template sections stay in
        /// place, and the new section is appended after them.
        /// </summary>
        private async Task BuildWorkSheetWordContract(WordFileHandler handler, List<GALREVAN.FileManagementService.Entities.NodeEntity> nodes)
        {
            handler.DefaultConfigureWord();
            WordDocument document = handler.GetDocument();

            // xoá section đầu tiên
            document.Sections.RemoveAt(0);

            // AddSection appends at the end, so this new section follows whatever sections remain
            // after the removal.
            WSection section = document.AddSection() as WSection;

            WParagraphStyle pStyle = document.AddParagraphStyle("Default") as WParagraphStyle;
            pStyle.CharacterFormat.FontName = "TimesNewRoman";
            pStyle.CharacterFormat.FontSize = 14f;
            pStyle.ParagraphFormat.BeforeSpacing = 0;
            pStyle.ParagraphFormat.AfterSpacing = 8;
            pStyle.ParagraphFormat.LineSpacing = 13.8f;


            //Add a table and import the data
            IWTable table = section.AddTable();
            // Rows are node count plus two, for the title and the header, e.g. 4 nodes give 6
            // rows, with data in rows 2 to 5; there are always 3 columns.
            table.ResetCells(nodes.Count + 2, 3);

            // Apply merging from the specific cell index
            table.ApplyHorizontalMerge(0, 0, 2);

            //Adding the text to the Table cell.
            WTextBody cellTitle = table[0, 0];

            // Row 0 was merged across columns 0 to 2 just above, so this title spans the full
            // table width.
            IWTextRange paragraph = cellTitle.AddParagraph().AppendText("Danh sách hợp đồng trong một kế hoạch");
            paragraph.CharacterFormat.FontSize = 14f;

            // title
            table[0, 0].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
            table[0, 0].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;

            // header
            WTextBody headerC1 = table[1, 0];
            IWTextRange paragraphH1 = headerC1.AddParagraph().AppendText("Mã hợp đồng");
            paragraphH1.CharacterFormat.FontSize = 14f;
            WTextBody headerC2 = table[1, 1];
            IWTextRange paragraphH2 = headerC2.AddParagraph().AppendText("Bảo lãnh hợp đồng");
            paragraphH2.CharacterFormat.FontSize = 14f;
            WTextBody headerC3 = table[1, 2];
            IWTextRange paragraphH3 = headerC3.AddParagraph().AppendText("Bảo lãnh bảo hành");
            paragraphH3.CharacterFormat.FontSize = 14f;
            // Only the header row gets a fixed height; data rows size to their multi-line text.
            table.Rows[1].Height = 20;
            // Three iterations, one per column created by ResetCells, shade and centre every
            // header cell.
            for (int i = 0; i < 3; i++)
            {
                table[1, i].CellFormat.BackColor = Syncfusion.Drawing.Color.DarkBlue;
                table[1, i].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
                table[1, i].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;
            }

            // Data starts at row 2 because rows 0 and 1 hold the title and header; the last node
            // fills row nodes.Count + 1, the final row ResetCells made.
            int startRow = 2;

            foreach (var item in nodes)
            {
                // tạo cột thông tin bảo lãnh
                string guarantee = GetGuaranteeDetails(item);

                // tạo cột thông tin hợp đồng
                string composition = GetContractDetails(item);
                WTextBody cellC1 = table[startRow, 0];
                cellC1.AddParagraph().AppendText(item.Code);
                WTextBody cellC2 = table[startRow, 1];
                cellC2.AddParagraph().AppendText($"{guarantee}");
                WTextBody cellC3 = table[startRow, 2];
                cellC3.AddParagraph().AppendText($"{composition}");

                startRow++;
            }
        }
        /// <summary>
        /// Builds the six guarantee lines used by the Word export, the same text the spreadsheet
        /// export builds inline. A null node, null metadata or missing field yields the label with
        /// nothing after it. When several entries share a FieldName, FirstOrDefault takes the
        /// first.
        /// </summary>
        private string GetGuaranteeDetails(GALREVAN.FileManagementService.Entities.NodeEntity? node)
        {
            var guarantee = new List<string>
    {
        $"Hình thức: {node?.MetadataObj?.FirstOrDefault(x => x.FieldName == "TypeGuarantee")?.FieldValues}",
        $"Ngân hàng bảo lãnh: {node?.MetadataObj?.FirstOrDefault(x => x.FieldName == "BankGuarantee")?.FieldValues}",
        $"Số chứng thư bảo lãnh: {node?.MetadataObj?.FirstOrDefault(x => x.FieldName == "CertificateGuarantee")?.FieldValues}",
        $"Ngày hết hạn chứng thư: {node?.MetadataObj?.FirstOrDefault(x => x.FieldName == "DateGuarantee")?.FieldValues}",
        $"Tỉ lệ: {node?.MetadataObj?.FirstOrDefault(x => x.FieldName == "PercenGuarantee")?.FieldValues}",
        $"Số tiền: {node?.MetadataObj?.FirstOrDefault(x => x.FieldName == "CashGuarantee")?.FieldValues}"
    };
            // Newline-joined so the whole block goes into a single cell paragraph.
            return string.Join("\n", guarantee);
        }

        /// <summary>
        /// Contract counterpart of GetGuaranteeDetails: same six-line layout and the same null
        /// handling, reading the Contract-suffixed metadata fields.
        /// </summary>
        private string GetContractDetails(GALREVAN.FileManagementService.Entities.NodeEntity? node)
        {
            List<string> contract = new List<string>
        {
            $"Hình thức hợp đồng: {node?.MetadataObj?.FirstOrDefault(x => x.FieldName == "TypeContract")?.FieldValues}",
            $"Ngân hàng hợp đồng: {node?.MetadataObj?.FirstOrDefault(x => x.FieldName == "BankContract")?.FieldValues}",
            $"Số chứng thư hợp đồng: {node?.MetadataObj?.FirstOrDefault(x => x.FieldName == "CertificateContract")?.FieldValues}",
            $"Ngày hết hạn hợp đồng: {node?.MetadataObj?.FirstOrDefault(x => x.FieldName == "DateContract")?.FieldValues}",
            $"Tỉ lệ hợp đồng: {node?.MetadataObj?.FirstOrDefault(x => x.FieldName == "PercenContract")?.FieldValues}",
            $"Số tiền hợp đồng: {node?.MetadataObj?.FirstOrDefault(x => x.FieldName == "CashContract")?.FieldValues}"
        };
            // Joined the same way as the guarantee text, so both detail columns have matching line
            // structure.
            return string.Join("\n", contract);
        }
    }
}
