/*
 * Builds an Excel cataloging report from document search results. GetFileExcel loads archive-type
 * categories and record-collection nodes as name lookups, then GetSearchDocument pages through the
 * search service to gather every matching document. It copies the template workbook and opens the
 * copy, and MapDataToSheet writes one row per document into its first worksheet. The filled
 * workbook comes back as a memory stream, and the temporary copy is deleted whether or not the run
 * succeeds.
 */
using GALREVAN.BaseCategory.Business;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Models;
using GALREVAN.SearchService.Business;
using GALREVAN.SearchService.Entities;
using GALREVAN.SLibrary.ExcelFlow.Business.Constants;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Cataloging
{
    public class CatalogingReportService : ICatalogingReportService
    {
        private readonly ISearchService _searchService;
        private readonly INodeRepository _nodeRepository;
        private readonly IBaseCategoryRepository _baseCategoryRepository;

        public CatalogingReportService(ISearchService searchService, IBaseCategoryRepository baseCategoryRepository, INodeRepository nodeRepository)
        {
            _searchService = searchService;
            _baseCategoryRepository = baseCategoryRepository;
            _nodeRepository = nodeRepository;
        }

        /// <summary>
        /// The lookups and the full search run before the template is copied, so a failing fetch
        /// never leaves a temporary file behind.
        /// </summary>
        public async Task<MemoryStream> GetFileExcel(Guid applicationId, string rootPath, string fileName, SearchService.Business.SearchDocumentQueryModel queryModel)
        {
            var templateFile = Path.Combine(ExcelFlowConstants.FolderPath, "TemplateCatalogingReport.xlsx");
            var virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, $"Virtual_{Guid.NewGuid()}_TemplateCatalogingReport.xlsx");

            var fileTypes = await _baseCategoryRepository.ListAllAsync(applicationId, "filenet-archive-type");
            // Fetches a single page of up to 9999 record-collection nodes; column 5 can only show
            // names found in this list.
            var responseNode = await _nodeRepository.ListAllAsync(applicationId, new NodeQueryModel { ApplicationId = applicationId, Type = "filenet-record-collection", CurrentPage = 1, PageSize = 9999 });
            var searchDocument = await GetSearchDocument(queryModel);

            ExcelFileHandler handler = null;

            try
            {
                // The template is copied and only the copy, named with a new Guid for this call, is
                // edited, so the template stays untouched and concurrent runs do not meet.
                File.Copy(templateFile, virtualFile, true);

                handler = new(virtualFile, FileMode.Open);

                handler.DefaultConfigureExcel();
                handler.GetWorksheet(0);
                MapDataToSheet(handler, searchDocument, fileTypes.ToList(), responseNode.ToList());

                // The workbook is saved synchronously, and Task.FromResult only wraps that stream
                // for the async signature.
                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Any failure while copying, opening or filling the workbook reaches the caller as
                // an ArgumentException, with the original exception kept as its inner exception.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                // The handler is disposed before the copy is deleted, since the open workbook may
                // still hold the file.
                handler?.Dispose();
                File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// Sets the caller's query model to 1000 per page and overwrites its CurrentPage on each
        /// pass. The page count is taken from the first response only. For example, if the first
        /// page reports TotalPages 3, pages 1 to 3 are fetched, giving at most 3000 documents. A
        /// first response reporting 0 ends the loop after that page.
        /// </summary>
        private async Task<List<SearchDocumentResponseModel>> GetSearchDocument(SearchDocumentQueryModel queryModel)
        {
            queryModel.PageSize = 1000;
            queryModel.CurrentPage = 1;

            var searchDocuments = new List<SearchDocumentResponseModel>();
            var totalPages = 1;

            // A page whose fetch throws stops the report: the error reaches the caller rather than
            // a report built from part of the data.
            for (int i = 1; i <= totalPages; i++)
            {
                try
                {
                    queryModel.CurrentPage = i;
                    var results = await _searchService.FilterAsync(queryModel);
                    if (results != null)
                    {
                        searchDocuments.AddRange(results.Content);
                    }

                    if (totalPages == 1)
                    {
                        totalPages = results.TotalPages;
                    }
                }
                catch
                {
                    throw;
                }
            }

            return searchDocuments;
        }

        private void MapDataToSheet(ExcelFileHandler handler, List<SearchDocumentResponseModel> content, List<BaseCategoryEntity> baseCategories, List<NodeEntity> nodeEntities)
        {
            var worksheet = handler.GetWorksheet(0);
            var styleRowCenter = handler.CreateStyleTableRowCenter();

            // Document i goes to worksheet row i + 2, because Range indexes are 1-based and row 1
            // is the template's header. So content[0] fills row 2.
            for (int i = 0; i < content.Count; i++)
            {
                for (int index = 1; index <= 5; index++)
                {
                    worksheet.Range[i + 2, index].CellStyle = styleRowCenter;
                }

                worksheet.Range[i + 2, 1].Text = ExcelHepler.TryGetValue(content[i].AdditionProperties, "Code").ToUpper();
                worksheet.Range[i + 2, 2].Text = content[i].Title;
                // The author cell combines metadata keys 100a, 110a and 110b through AppendString,
                // in that order.
                var authors = new List<string>
                {
                    ExcelHepler.TryGetValue(content[i].Metadata, "100a"),
                    ExcelHepler.TryGetValue(content[i].Metadata, "110a"),
                    ExcelHepler.TryGetValue(content[i].Metadata, "110b")
                };
                worksheet.Range[i + 2, 3].Text = ExcelHelper.AppendString(authors);

                // The metadata holds only Guids for archive type and record collection, so their
                // display names are resolved against the lookups loaded in GetFileExcel.
                var archiveTypeId = ExcelHepler.TryConvertToGuid(content[i].Metadata, "ArchiveTypeId");
                var recordCollectionId = ExcelHepler.TryConvertToGuid(content[i].Metadata, "RecordCollectionId");

                worksheet.Range[i + 2, 4].Text = ExcelHelper.FindName(baseCategories, archiveTypeId);
                worksheet.Range[i + 2, 5].Text = ExcelHelper.FindName(nodeEntities, recordCollectionId);
            }


            // Restyles the whole filled block in one range. With 3 documents, for example, this
            // covers A2:E4.
            worksheet.Range[$"A2:E{content.Count + 1}"].CellStyle = styleRowCenter;
        }
    }
}
