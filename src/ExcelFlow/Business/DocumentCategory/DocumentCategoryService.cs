/*
 * Exports documents with code, name, author and archive-type name to Excel. GetFileExcel first
 * loads the archive-type category list for the application, then runs the caller's search; with no
 * hits it returns the blank template from GetFileTemplate. Otherwise the template is copied to a
 * scratch file, and BuildWorkSheet fills the first worksheet, turning each document's
 * ArchiveTypeId into a name through GetArchiveTypeName. The workbook is returned as a
 * MemoryStream, failures become ArgumentException, and the scratch copy is deleted in finally.
 */
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.Framework.Common;
using GALREVAN.SearchService.Business;
using GALREVAN.SearchService.Entities;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.BaseCategory.Business;
using GALREVAN.BaseService.Entities;

namespace GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory
{
    public class DocumentCategoryService : IDocumentCategoryService
    {
        private readonly ISearchService _searchService;
        private readonly IBaseCategoryRepository _baseCategoryRepo;
        /// <summary>
        /// Folder under the application's base directory holding the template and the per-call
        /// scratch copies.
        /// </summary>
        private string _folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile");
        public DocumentCategoryService(ISearchService searchService, IBaseCategoryRepository baseCategoryRepo)
        {
            _searchService = searchService;
            _baseCategoryRepo = baseCategoryRepo;
        }
        public async Task<MemoryStream> GetFileExcel(Guid applicationId, SearchDocumentQueryModel queryModel)
        {
            //Get data trả về pagination
            string templateFile = Path.Combine(_folderPath, "TemplateDocumentCategory.xlsx");
            string virtualFile = Path.Combine(_folderPath, $"Virtual_{Guid.NewGuid()}_TemplateDocumentCategory.xlsx");


            // The category list is read once per export, so each row's lookup is done in memory;
            // .Result waits for it before the search starts.
            var archiveTypesTask = _baseCategoryRepo.ListAllAsync(applicationId, "filenet-archive-type");
            List<BaseCategoryEntity> archiveTypes = archiveTypesTask.Result.ToList();

            // Only the page described by the caller's queryModel is exported; no further pages are
            // fetched.
            ExtraPaginationResponse<SearchDocumentResponseModel> documentSlipResponse = await _searchService.FilterAsync(queryModel);
            // A null or empty result returns the blank template instead of an empty generated
            // file.
            if (documentSlipResponse == null || !documentSlipResponse.Content.Any())
            {
                return await GetFileTemplate();
            }

            ExcelFileHandler excelFileHandler = null;
            try
            {
                // Each export copies to a scratch file named with a new Guid, so concurrent or
                // interrupted exports do not collide on one path.
                File.Copy(templateFile, virtualFile);
                excelFileHandler = new ExcelFileHandler(virtualFile, FileMode.Open);
                excelFileHandler.DefaultConfigureExcel();

                var workSheet = excelFileHandler.GetWorksheet(0);
                // The preloaded archive types go in with the documents, so building rows makes no
                // repository calls.
                BuildWorkSheet(excelFileHandler, workSheet, documentSlipResponse.Content.ToList(), archiveTypes);

                return await Task.FromResult(excelFileHandler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Any failure, including a bad ArchiveTypeId raised inside BuildWorkSheet,
                // surfaces as ArgumentException with the original as InnerException.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                excelFileHandler?.Dispose();
                // Runs after Dispose; if the copy was never created, File.Delete has nothing to
                // remove and does not throw.
                File.Delete(virtualFile);
            }
        }
        /// <summary>
        /// Returns the template file directly as a stream, used when the search finds nothing.
        /// </summary>
        public async Task<MemoryStream> GetFileTemplate()
        {
            ExcelFileHandler excelFileHandler = null;
            try
            {
                string fileName = "TemplateDocumentCategory.xlsx";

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

        /// <summary>
        /// Fills rows from row 2 down, one per document, styling columns A to D; document i = 0
        /// goes to A2 through D2.
        /// </summary>
        private void BuildWorkSheet(ExcelFileHandler handler, IWorksheet workSheet, List<SearchDocumentResponseModel> resDocument, List<BaseCategoryEntity> archiveTypes)
        {
            IStyle cellStyle = handler.CreateStyleTableRowCenter();
            for (int i = 0; i < resDocument.Count; i++)
            {
                for (int j = 1; j <= 4; j++)
                {
                    workSheet.Range[i + 2, j].CellStyle = cellStyle;
                }

                // Mã
                workSheet.Range[$"A{(i + 2)}"].Text = ExcelHepler.TryGetValue(resDocument[i].AdditionProperties, "Code");
                // Tên
                workSheet.Range[$"B{(i + 2)}"].Text = ExcelHepler.TryGetValue(resDocument[i].AdditionProperties, "Name");
                // Tác giả
                workSheet.Range[$"C{(i + 2)}"].Text = ExcelHepler.TryGetValue(resDocument[i].AdditionProperties, "TacGia");
                //Loại hồ sơ
                string archiveTypeId = ExcelHepler.TryGetValue(resDocument[i].Metadata, "ArchiveTypeId");
                // A missing or empty ArchiveTypeId writes an empty cell; a non-empty value that is
                // not a Guid makes Guid.Parse throw, and GetFileExcel's catch reports it as
                // ArgumentException.
                if (!string.IsNullOrEmpty(archiveTypeId))
                {
                    workSheet.Range[$"D{(i + 2)}"].Text = GetArchiveTypeName(Guid.Parse(archiveTypeId), archiveTypes);
                }
                else
                {
                    workSheet.Range[$"D{(i + 2)}"].Text = "";
                }
            }
            // Row heights are refitted once, after all rows are written.
            workSheet.UsedRange.AutofitRows();
        }

        /// <summary>
        /// Searches the preloaded list linearly by Id; with no match FirstOrDefault gives null, so
        /// the name is null, and with duplicate Ids the first entry wins.
        /// </summary>
        private string GetArchiveTypeName(Guid id, List<BaseCategoryEntity> archiveTypes)
        {
            string name = archiveTypes.Where(x => x.Id == id)?.FirstOrDefault()?.Name;
            return name;
        }
    }
}
