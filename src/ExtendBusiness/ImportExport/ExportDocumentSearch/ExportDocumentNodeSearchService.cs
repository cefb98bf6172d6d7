/*
 * Exports file-search results as an Excel or Word table, or exports a folder tree as a ZIP stream.
 * The two search exports follow the same path. Each runs one filter query capped at the first 999
 * hits and copies a template under a unique temporary name. It fills the rows, returns the
 * document as a MemoryStream and deletes the copy in a finally block. The folder export first
 * creates a work directory named by a fresh Guid. It walks the node tree depth-first, mirroring
 * folders as directories and downloading each file over HTTP. It then zips the directory and
 * deletes it whether or not the walk succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Business.SearchServices;
using GALREVAN.FileManagementService.Entities.Enums;
using GALREVAN.FileManagementService.Models;
using GALREVAN.SearchService.Entities;
using GALREVAN.SLibrary.ExcelFlow.Business.Constants;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.Model;
using Syncfusion.DocIO.DLS;
using Syncfusion.Drawing;
using Syncfusion.XlsIO;
using GALREVAN.SLibrary.Business;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.ExportDocumentSearch
{
    /// <summary>
    /// Holds no per-call state beyond the injected services, so calls do not share data through the
    /// instance.
    /// </summary>
    public class ExportDocumentNodeSearchService : IExportDocumentNodeSearchService
    {
        private readonly IFileSearchService _searchService;
        private readonly INodeBaseService _nodeBaseService;
        private readonly FileSettings _fileSettings;
        /// <summary>
        /// Stores the services as given; no null checks are made here.
        /// </summary>
        public ExportDocumentNodeSearchService(IFileSearchService fileSearchService, INodeBaseService nodeBaseService, FileSettings fileSettings)
        {
            this._searchService = fileSearchService;
            this._nodeBaseService = nodeBaseService;
            _fileSettings = fileSettings;
        }

        /// <summary>
        /// Returns the filled Excel workbook; applicationId is not read on this path.
        /// </summary>
        public async Task<MemoryStream> GetFileExcelDocumentFile(Guid applicationId, FileSearchQueryModel queryModel, RequestUser actor)
        {
            var templateFile = Path.Combine(ExcelFlowConstants.FolderPath, "TemplateFileSearch.xlsx");
            // A new Guid per call gives each export its own copy, so concurrent exports never open
            // or delete each other's file.
            string virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, $"Virtual_{Guid.NewGuid()}_TemplateFileSearch.xlsx");

            // The caller's query model is modified in place, and only page 1 of size 999 is
            // requested, so at most 999 results reach the sheet.
            queryModel.CurrentPage = 1;
            queryModel.PageSize = 999;
            var resultSearch = await _searchService.FilterAsync(queryModel, actor);

            ExcelFileHandler handler = null;
            try
            {
                // Overwrite is true, though the Guid name makes an existing file unlikely.
                File.Copy(templateFile, virtualFile, true);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();
                MapDataToSheetExcelDocumentFile(handler, resultSearch.Content.ToList());
                // The stream is already built synchronously; Task.FromResult only wraps it to fit
                // the async signature.
                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Every failure, including template copy errors, surfaces as ArgumentException
                // carrying the original message and the original exception as inner.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                // The handler is disposed first so the copied file is closed before deletion is
                // attempted.
                handler?.Dispose();
                File.Delete(virtualFile);
            }
        }
        /// <summary>
        /// Writes one row per result beginning at row 3, leaving rows 1 and 2 as the template has
        /// them; the third result, for example, lands on row 5.
        /// </summary>
        private void MapDataToSheetExcelDocumentFile(ExcelFileHandler handler, List<SearchDocumentResponseModel> nodes)
        {
            var activeSheet = handler.GetWorksheet(0);
            handler.CreateStyleTableRowCenter();
            IStyle styleChild1Child2Rows = handler.CreateStyleTableRowLeft();
            IStyle styleDateRow = handler.CreateStyleTableRowRight();
            // Row index is 1-based in Excel addressing, so 3 is the first row below a two-row
            // header.
            var i = 3;
            foreach (var item in nodes)
            {
                activeSheet.Range[$"A{i}"].Text = item?.Title ?? string.Empty;
                activeSheet.Range[$"A{i}"].CellStyle = styleChild1Child2Rows;

                // Columns B and C are written blank and column E gets a dash, while A carries the
                // title and D the creation date.
                activeSheet.Range[$"B{i}"].Text = "";
                activeSheet.Range[$"B{i}"].CellStyle = styleChild1Child2Rows;

                activeSheet.Range[$"C{i}"].Text = "";
                activeSheet.Range[$"C{i}"].CellStyle = styleChild1Child2Rows;

                // The CreatedOnDate entry from the result's extra properties is parsed and
                // rewritten as day/month/year text.
                activeSheet.Range[$"D{i}"].Text = DateTime.Parse(item?.AdditionProperties.TryGetValue("CreatedOnDate")).ToString("dd/MM/yyyy") ?? string.Empty;
                activeSheet.Range[$"D{i}"].CellStyle = styleDateRow;

                activeSheet.Range[$"E{i}"].Text = "-";
                activeSheet.Range[$"E{i}"].CellStyle = styleDateRow;

                i++;
            }
        }

        // Document Word
        // ===============
        public async Task<MemoryStream> GetFileWordDocumentFile(Guid applicationId, FileSearchQueryModel queryModel, RequestUser actor)
        {
            // Returns the filled Word document, or the untouched template when the search returns
            // no content list.
            var templateFile = Path.Combine(ExcelFlowConstants.FolderPath, "TemplateFileSearch.docx");
            string virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, $"Virtual_{Guid.NewGuid()}_TemplateFileSearch.docx");

            queryModel.CurrentPage = 1;
            queryModel.PageSize = 999;
            var resultSearch = await _searchService.FilterAsync(queryModel, actor);

            // Unlike the Excel export, a null result list returns the template file as-is instead
            // of building an empty table.
            if (resultSearch.Content == null)
            {
                return await ExcelHepler.GetFileTemplate(ExcelFlowConstants.FolderPath, "TemplateFileSearch.docx");
            }

            WordFileHandler handler = null;
            try
            {
                File.Copy(templateFile, virtualFile, true);
                handler = new WordFileHandler(virtualFile, FileMode.Open);
                // The builder is awaited, although its body contains no awaits and runs
                // synchronously.
                await BuildWorkSheetWordDocumentFile(handler, resultSearch.Content.ToList());
                return handler.SaveMemoryStream();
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
        /// Builds a fresh section holding one table with nodes.Count + 2 rows and 5 columns. With 3
        /// results there are 5 rows: row 0 is the merged title, row 1 the headers and rows 2–4 the
        /// data.
        /// </summary>
        private async Task BuildWorkSheetWordDocumentFile(WordFileHandler handler, List<SearchDocumentResponseModel> nodes)
        {
            handler.DefaultConfigureWord();

            WordDocument doc = handler.GetDocument();
            // Xóa cái đầu tiên
            doc.Sections.RemoveAt(0);
            // Added after the template's first section is removed, so the table is written into a
            // new empty section.
            WSection section = doc.AddSection() as WSection;
            // Registers a paragraph style named Default on the document; the cells below set their
            // own font size to 14.
            WParagraphStyle defaultStyle = doc.AddParagraphStyle("Default") as WParagraphStyle;
            defaultStyle.CharacterFormat.FontName = "TimesNewRoman";
            defaultStyle.CharacterFormat.FontSize = 14.0f;
            defaultStyle.ParagraphFormat.BeforeSpacing = 0;
            defaultStyle.ParagraphFormat.AfterSpacing = 8;
            defaultStyle.ParagraphFormat.LineSpacing = 13.8f;

            var table = section.AddTable();
            // Two extra rows reserve space for the title and header rows ahead of the data rows.
            table.ResetCells(nodes.Count + 2, 5);

            // Ghép và thêm column
            {
                // Merges columns 0 through 4 of row 0 into one cell so the title spans the full
                // table width.
                table.ApplyHorizontalMerge(0, 0, 4);
                table[0, 0].AddParagraph().AppendText("Danh sách tìm kiếm").CharacterFormat.FontSize = 14;
                table[0, 0].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
                table[0, 0].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;

                table[1, 0].AddParagraph().AppendText("Tên").CharacterFormat.FontSize = 14;
                table[1, 1].AddParagraph().AppendText("Nhãn").CharacterFormat.FontSize = 14;
                table[1, 2].AddParagraph().AppendText("Chủ sở hữu").CharacterFormat.FontSize = 14;
                table[1, 3].AddParagraph().AppendText("Ngày tạo").CharacterFormat.FontSize = 14;
                table[1, 4].AddParagraph().AppendText("Kích cỡ Tệp").CharacterFormat.FontSize = 14;

                table.Rows[1].Height = 20;
                // The loop bound 5 must match the column count passed to ResetCells, or the header
                // indexing goes out of range.
                for (int i = 0; i < 5; i++)
                {
                    table[1, i].CellFormat.BackColor = Color.DarkBlue;
                    table[1, i].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
                    table[1, i].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;
                }
            }

            // Build data 
            {
                // Data starts at row 2, directly below the header, and i advances once per node so
                // row i matches the node's position plus 2.
                int i = 2;
                foreach (var item in nodes)
                {
                    table[i, 0].AddParagraph().AppendText(item?.Title ?? string.Empty);
                    table[i, 1].AddParagraph().AppendText("");
                    table[i, 2].AddParagraph().AppendText("");
                    table[i, 3].AddParagraph().AppendText(DateTime.Parse(item?.AdditionProperties.TryGetValue("CreatedOnDate")).ToString("dd/MM/yyyy") ?? string.Empty);
                    table[i, 4].AddParagraph().AppendText("-");
                    i++;
                }
            }
        }

        #region đệ quy

        /// <summary>
        /// Looks up the export root folder, mirrors its subtree on disk and returns it zipped.
        /// </summary>
        public async Task<MemoryStream> GetFolderDocument(Guid applicationId, ExportFolderQueryModel exportFolderQuery, RequestUser actor)
        {
            var folder = await _nodeBaseService.FindAsync(applicationId, exportFolderQuery.Id, actor);
            // Mỗi lần xuất dùng một thư mục làm việc riêng, xoá sau khi nén
            string workFolder = Guid.NewGuid().ToString();
            // The work folder is a relative path, so it is created under the process's current
            // directory. A null folder Code collapses folderPath to the work folder itself.
            string folderPath = Path.Combine(workFolder, folder.Code ?? "");
            Directory.CreateDirectory(folderPath);

            var queryModel = new NodeQueryModel
            {
                ApplicationId = applicationId,
                ParentId = folder.Id,
                IncludeFile = true,
                CurrentPage = 1,
                PageSize = 999
            };

            // The zip is built inside the try so the whole work folder, recursively, is deleted
            // only after compression or after any failure.
            try
            {
                await GetFolderDocumentByParentId(applicationId, queryModel, actor, folderPath);
                return await ZipFolderAsync(folderPath);
            }
            finally
            {
                Directory.Delete(workFolder, true);
            }
        }

        /// <summary>
        /// Lists the children of one parent node and recurses into each subfolder. Every level
        /// issues its own query capped at 999 children.
        /// </summary>
        private async Task GetFolderDocumentByParentId(
            Guid applicationId,
            NodeQueryModel queryModel,
            RequestUser actor,
            string currentFolderPath)
        {
            var resultGetData = await _nodeBaseService.GetAllAsync(applicationId, queryModel, actor);

            // An empty or null child list ends this branch, leaving an empty directory that the
            // zip step still records.
            if (resultGetData.Content == null || !resultGetData.Content.Any())
            {
                return;
            }

            foreach (var item in resultGetData.Content)
            {
                // Any node type other than Folder is treated as a downloadable file.
                if (item.NodeTypeObj == NodeTypeEnum.Folder)
                {
                    string newFolderPath = Path.Combine(currentFolderPath, item.Code ?? "");
                    Directory.CreateDirectory(newFolderPath);

                    var childQueryModel = new NodeQueryModel
                    {
                        ApplicationId = applicationId,
                        ParentId = item.Id,
                        IncludeFile = true,
                        CurrentPage = 1,
                        PageSize = 999
                    };

                    await GetFolderDocumentByParentId(applicationId, childQueryModel, actor, newFolderPath);
                }
                else
                {
                    // Files are named by node Code; two files sharing a Code in one folder end up
                    // as a single file, since the later write overwrites the earlier.
                    string filePath = Path.Combine(currentFolderPath, item.Code ?? "");
                    await DownloadFileAsync(applicationId, item, filePath);
                }
            }
        }

        /// <summary>
        /// Downloads one file node to disk, creating its directory if needed. A missing or empty
        /// body is reported as an error rather than written.
        /// </summary>
        private async Task DownloadFileAsync(
              Guid applicationId,
              NodeFullResponseModel node,
              string filePath)
        {
            try
            {
                string directory = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // Tải nội dung trực tiếp
                byte[] fileBytes = await GetFileDataDirectly(node.Id, node.FileMetadataObject.AbsoluteUri);
                // A zero-length body is rejected here, so empty files are never written. The
                // exception is then caught below and wrapped again with the node ID.
                if (fileBytes != null && fileBytes.Length > 0)
                {
                    await File.WriteAllBytesAsync(filePath, fileBytes);
                }
                else
                {
                    throw new Exception($"Nội dung tệp không hợp lệ cho node ID: {node.Id}");
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                // Replaces the original exception with a new message and does not attach it as
                // inner.
                throw new System.IO.FileNotFoundException($"Tệp không tồn tại cho node ID: {node.Id}");
            }
            catch (Exception ex)
            {
                // Every other failure, including the HTTP status error, is wrapped with the node
                // ID and keeps the original as inner.
                throw new Exception($"Lỗi trong quá trình tải tệp cho node ID: {node.Id}. Chi tiết: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Performs a plain GET on the stored absolute URI with a client created and disposed per
        /// call; any non-success status throws.
        /// </summary>
        private async Task<byte[]> GetFileDataDirectly(Guid nodeId, string file)
        {
            using (var httpClient = new HttpClient())
            {
                var response = await httpClient.GetAsync(file);
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception($"Không thể tải tệp từ {file}. Mã trạng thái: {response.StatusCode}");
                }

                return await response.Content.ReadAsByteArrayAsync();
            }
        }

        // Hàm nén thư mục
        private async Task<MemoryStream> ZipFolderAsync(string folderPath)
        {
            // Builds the ZIP in memory from the on-disk folder. Folder entries are added
            // explicitly so empty directories survive. Every entry is placed under the root
            // folder's name: for root work/Docs, the file work/Docs/A/x.pdf becomes Docs/A/x.pdf.
            MemoryStream memoryStream = new MemoryStream();

            // Sử dụng ZipArchive để tạo file ZIP
            using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
            {
                // Lấy danh sách tất cả tệp và thư mục từ thư mục gốc
                var filePaths = Directory.GetFiles(folderPath, "*.*", SearchOption.AllDirectories);
                // Subdirectories are listed separately because GetFiles alone would drop folders
                // with no files.
                var folderPaths = Directory.GetDirectories(folderPath, "*", SearchOption.AllDirectories);

                // Bắt đầu thêm thư mục gốc vào file zip
                string rootFolderNameInZip = Path.GetFileName(folderPath) + "/"; // Thêm "/" để chỉ định thư mục
                // The trailing slash makes the archive treat the entry as a directory rather than
                // an empty file.
                archive.CreateEntry(rootFolderNameInZip);

                foreach (var dirPath in folderPaths)
                {
                    // Điều chỉnh đường dẫn của thư mục
                    string relativeDirPath = Path.Combine(Path.GetFileName(folderPath), Path.GetRelativePath(folderPath, dirPath)) + "/";
                    archive.CreateEntry(relativeDirPath); // Tạo thư mục trong zip
                }

                // Thêm tệp vào cấu trúc thư mục trong ZIP
                foreach (var filePath in filePaths)
                {
                    // Lấy đường dẫn tương đối và thêm vào zip
                    string relativePath = Path.Combine(Path.GetFileName(folderPath), Path.GetRelativePath(folderPath, filePath));
                    // Reads each file from disk, which is why the work folder must still exist
                    // until this loop finishes.
                    archive.CreateEntryFromFile(filePath, relativePath);
                }
            }

            // Đặt lại vị trí MemoryStream để có thể đọc được từ đầu
            memoryStream.Position = 0;

            // The archive is created with leaveOpen true, so disposing it flushes the ZIP without
            // closing this stream. Position is rewound to 0 for the caller, who owns and must
            // dispose the stream.
            return memoryStream;
        }
        #endregion

    }
}
