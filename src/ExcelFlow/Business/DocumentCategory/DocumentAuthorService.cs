/*
 * Exports documents with their code, name, author and one metadata value to Excel. GetFileExcel
 * builds its own search query from applicationId, reads every page the first response reports,
 * then copies the template to a scratch file, fills the first worksheet through BuildWorkSheet and
 * returns the workbook as a MemoryStream. An empty first page returns the blank template from
 * GetFileTemplate instead. Failures are rethrown as ArgumentException, and the scratch copy is
 * deleted in a finally block.
 */
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.SearchService.Business;
using GALREVAN.SearchService.Entities;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using Syncfusion.XlsIO;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using GALREVAN.Framework.Common;

namespace GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory
{
    public class DocumentAuthorService : IDocumentAuthorService
    {
        private readonly ISearchService _searchService;
        private string _folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile");
        public DocumentAuthorService(ISearchService searchService)
        {
            _searchService = searchService;
        }
        public async Task<MemoryStream> GetFileExcel(Guid applicationId, SearchDocumentQueryModel queryModel)
        {
            //Get data trả về pagination
            string templateFile = Path.Combine(_folderPath, "TemplateDocumentAuthor.xlsx");
            string virtualFile = Path.Combine(_folderPath, $"Virtual_{Guid.NewGuid()}_TemplateDocumentAuthor.xlsx");

            // Records are fetched 999 a page; the pages after the first are read below, so every
            // document goes into the file.
            SearchDocumentQueryModel query = new SearchDocumentQueryModel
            {
                ApplicationId = applicationId,
                CurrentPage = 1,
                PageSize = 999,
                ObjectType = "filenet-record"
            };
            ExtraPaginationResponse<SearchDocumentResponseModel> documentSlipResponse = await _searchService.FilterAsync(query);
            // Checked on page 1 only; a null or empty first page means there are no rows to
            // export, so the blank template is returned.
            if (documentSlipResponse == null || !documentSlipResponse.Content.Any())
            {
                return await GetFileTemplate();
            }
            // TotalPages comes from the first response; if it is 3, pages 2 and 3 are requested
            // and appended in order, while a value of 1 or 0 skips the loop. The same query object
            // is reused with only CurrentPage changing.
            for (query.CurrentPage = 2; query.CurrentPage <= documentSlipResponse.TotalPages; query.CurrentPage++)
            {
                // Each pass appends one page to Content and materialises the result with ToList,
                // so the full set is in memory before the workbook is opened.
                documentSlipResponse.Content = documentSlipResponse.Content.Concat((await _searchService.FilterAsync(query)).Content).ToList();
            }

            ExcelFileHandler excelFileHandler = null;
            try
            {
                // The scratch path carries a new Guid, so a copy left behind or another running
                // export does not make File.Copy throw.
                File.Copy(templateFile, virtualFile);
                excelFileHandler = new ExcelFileHandler(virtualFile, FileMode.Open);
                excelFileHandler.DefaultConfigureExcel();

                var workSheet = excelFileHandler.GetWorksheet(0);
                BuildWorkSheet(excelFileHandler, workSheet, documentSlipResponse.Content.ToList());
                // Task.FromResult only wraps the stream that was already built synchronously.
                return await Task.FromResult(excelFileHandler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                excelFileHandler?.Dispose();
                // Deletion follows Dispose; if the copy was never made, File.Delete finds no file
                // and does nothing.
                File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// One row per document from row 2 down, columns A to D, so document i lands in row i + 2
        /// below the template's header.
        /// </summary>
        private void BuildWorkSheet(ExcelFileHandler handler, IWorksheet workSheet, List<SearchDocumentResponseModel> resDocument)
        {
            IStyle cellStyle = handler.CreateStyleTableRowCenter();
            for (int i = 0; i < resDocument.Count; i++)
            {
                for (int j = 1; j <= 4; j++)
                {
                    workSheet.Range[i + 2, j].CellStyle = cellStyle;
                }

                // Số hiệu
                workSheet.Range[$"A{(i + 2)}"].Text = ExcelHepler.TryGetValue(resDocument[i].AdditionProperties, "Code").ToUpper();
                // Trích yếu
                workSheet.Range[$"B{(i + 2)}"].Text = ExcelHepler.TryGetValue(resDocument[i].AdditionProperties, "Name");
                // Tác giả
                workSheet.Range[$"C{(i + 2)}"].Text = ExcelHepler.TryGetValue(resDocument[i].AdditionProperties, "TacGia");
                // Column D reads Metadata under key 260b, while columns A to C read
                // AdditionProperties; only the code in column A is upper-cased.
                workSheet.Range[$"D{(i + 2)}"].Text = ExcelHepler.TryGetValue(resDocument[i].Metadata, "260b");
              
            }
            // Row heights are refitted once, after every row is written.
            workSheet.UsedRange.AutofitRows();
        }

        /// <summary>
        /// Returns the template file itself as a stream, without copying, for the no-data case.
        /// </summary>
        public async Task<MemoryStream> GetFileTemplate()
        {
            ExcelFileHandler excelFileHandler = null;
            try
            {
                string fileName = "TemplateDocumentAuthor.xlsx";
                string fileTemplate = Path.Combine(_folderPath, fileName);
                excelFileHandler = new ExcelFileHandler(fileTemplate, FileMode.Open);
                excelFileHandler.DefaultConfigureExcel();
                return await Task.FromResult(excelFileHandler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                excelFileHandler?.Dispose();
            }
        }
    }
}
