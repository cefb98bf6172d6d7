/*
 * Produces Excel and Word exports of library catalog nodes from template files, and checks or
 * imports record rows from an uploaded Excel sheet. The single-node export loads one node and
 * writes its fields into fixed cells of a detail template. The list exports first gather every
 * search result through GetSearchDocument. They then copy a template to a virtual file named with
 * a new Guid, open it through a handler, fill rows or a table, return the result as a MemoryStream
 * and delete the virtual file in finally. Imports read the first worksheet from row 3 down,
 * columns B to I, and match names against archive-type categories, organization categories and
 * record-collection nodes. Validation writes cell comments and returns the marked workbook. Import
 * builds NodeEntity objects, all or nothing, and queues a Hangfire job to save them.
 */
using Dapper;
using Hangfire;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using GALREVAN.BaseCategory.Business;
using GALREVAN.BaseService.Entities;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities.Base;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SLibrary.Business.Interceptors;
using GALREVAN.SLibrary.Business.SearchServices;
using GALREVAN.SLibrary.ExcelFlow.Business.Cataloging;
using GALREVAN.SLibrary.ExcelFlow.Business.Constants;
using GALREVAN.SLibrary.ExcelFlow.Business.Enums;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SLibrary.ExcelFlow.Business.Implements;
using GALREVAN.SLibrary.ExcelFlow.Models;
using GALREVAN.SLibraryFileIntegration.Bussiness;
using Serilog;
using Syncfusion.DocIO.DLS;
using Syncfusion.Drawing;
using Syncfusion.XlsIO;
using System.Data.SqlClient;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Cataloging
{
    public partial class CatalogingExportService : ICatalogingExportService
    {
        private readonly INodeService _nodeService;
        /// <summary>
        /// Called only by GetFileExcel, with the node converted to an entity, before the workbook
        /// is opened.
        /// </summary>
        private readonly ILoggingBeforeExportExcelNodeInterceptor _loggingBeforeExportExcelNodeInterceptor;
        private readonly IBaseCategoryService _categoryService;
        /// <summary>
        /// Read only by GetSearchDocument, which every list export uses to page through search
        /// results.
        /// </summary>
        private readonly ILibrarySearchService _librarySearchService;
        /// <summary>
        /// Read only for the FileMngDBSettings:ConnectionString entry used by the cataloging Excel
        /// mapping.
        /// </summary>
        private readonly IConfiguration _configuration;


        /// <summary>
        /// Stores the injected services as given; nothing is checked here, so a null dependency
        /// shows up only when a member that uses it runs.
        /// </summary>
        public CatalogingExportService(INodeService nodeService,
            ILoggingBeforeExportExcelNodeInterceptor loggingBeforeExportExcelNodeInterceptor,
            IBaseCategoryService categoryService,
            ILibrarySearchService librarySearchService,
            IConfiguration configuration
        )
        {
            _nodeService = nodeService;
            _loggingBeforeExportExcelNodeInterceptor = loggingBeforeExportExcelNodeInterceptor;
            _categoryService = categoryService;
            _librarySearchService = librarySearchService;
            _configuration = configuration;
        }

        /// <summary>
        /// Exports one node's detail sheet. It loads the node, converts it to an entity, runs the
        /// logging interceptor and fills the template through the single-node MapDataToSheet. A
        /// missing node throws ArgumentException("NodeNotFound") before any file is touched, so
        /// that message is not wrapped by the catch below.
        /// </summary>
        public async Task<MemoryStream> GetFileExcel(Guid applicationId, Guid nodeId, RequestUser actor)
        {
            // This export opens the template itself with FileMode.Open rather than first copying
            // it to a Guid-named virtual file as the list exports do.
            var templateFile = Path.Combine(ExcelFlowConstants.FolderPath, "TemplateCatalogingDetail.xlsx");
            var virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, "Virtual_TemplateCatalogingDetail.xlsx");
            var node = await _nodeService.FindAsync(applicationId, nodeId);
            if (node is null)
            {
                throw new ArgumentException("NodeNotFound");
            }

            // The interceptor and MapDataToSheet both take a NodeEntity, so the response model is
            // mapped first; the null-forgiving operator only silences the nullable warning, since
            // null was rejected just above.
            var nodeEntity = AutoMapperUtils.AutoMap<NodeFullResponseModel, FileManagementService.Entities.NodeEntity>(node!);
            // Runs before the workbook is opened, so the interceptor has already run even when
            // building the file fails afterwards.
            await _loggingBeforeExportExcelNodeInterceptor!.Intercept(applicationId, nodeEntity, actor);
            ExcelFileHandler? handler = null;
            try
            {
                handler = new ExcelFileHandler(templateFile, FileMode.Open);
                handler.DefaultConfigureExcel();
                MapDataToSheet(handler, nodeEntity);
                // SaveMemoryStream runs synchronously; wrapping it in a completed task and
                // awaiting it just yields the same stream.
                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Every failure inside the try, including file and Syncfusion errors, reaches
                // callers as an ArgumentException with the original message and the original
                // exception as inner exception.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                handler?.Dispose();
                File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// Imports record rows from an uploaded sheet. It returns -1 when BuildNodeEntity rejects
        /// the sheet and 1 once a save has been queued. A 1 only means the job was enqueued: the
        /// nodes are not yet stored, and a failing save does not reach this caller.
        /// </summary>
        public async Task<int> ImportByFileExcel(Guid applicationId, IFormFile file, RequestUser actor)
        {
            ExcelFileHandler? handler = null;
            // ExcelHelper chooses the path where the upload is opened from; the finally block
            // deletes it on every outcome, including the -1 return.
            var fullPath = ExcelHelper.GetPathByFile(file);

            try
            {
                handler = new ExcelFileHandler(fullPath, file);
                handler.DefaultConfigureExcel();
                // Only the first worksheet is read; BuildNodeEntity stops at the first bad row and
                // gives no reason, so callers use ValidateFileExcel to see what is wrong.
                var nodes = await BuildNodeEntity(applicationId, handler.GetWorksheet(0));
                if (nodes is null)
                {
                    return -1;
                }

                // Hangfire records this call with its arguments serialized and runs it later on a
                // worker, resolving the node service there, so the nodes and actor must survive
                // serialization.
                BackgroundJob.Enqueue(() => _nodeService.SaveAsync(applicationId, nodes, false, actor));
                return 1;
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                handler?.Dispose();
                File.Delete(fullPath);
            }
        }

        /// <summary>
        /// Checks an upload without saving anything. Unlike the import, it visits every row and
        /// attaches a comment to each offending cell. It then returns the same workbook with those
        /// comments, so the caller gets a marked file rather than a pass or fail value.
        /// </summary>
        public async Task<MemoryStream> ValidateFileExcel(Guid applicationId, IFormFile file, RequestUser actor)
        {
            ExcelFileHandler? handler = null;
            var fullPath = ExcelHelper.GetPathByFile(file);

            try
            {
                handler = new ExcelFileHandler(fullPath, file);
                handler.DefaultConfigureExcel();
                await ValidateFileData(applicationId, handler.GetWorksheet(0));
                return handler.SaveMemoryStream();
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                handler?.Dispose();
                File.Delete(fullPath);
            }
        }

        /// <summary>
        /// Runs the header check, loads the lookup lists once, then checks columns B to F of each
        /// data row and finally flags codes repeated within the sheet. It never stops early, so one
        /// file can carry many comments.
        /// </summary>
        private async Task ValidateFileData(Guid applicationId, IWorksheet worksheet)
        {
            // Nine expected headings, one per column A to I. Data cells are checked only in B to F
            // here, while the import also reads G to I.
            var headerColumn = new List<string>
            {
                "STT",
                "Mã biểu ghi",
                "Nhan đề",
                "Loại hình tài liệu",
                "Kho tài liệu",
                "Mục lục hồ sơ",
                "Mục lục phụ",
                "Tóm tắt mô tả",
                "Mô tả tài liệu"
            };
            // The header check runs before any lookup is loaded, so a sheet with wrong headings
            // fails before the category and node queries are made.
            ExcelHelper.ValidateHeader(worksheet.Range, 2, headerColumn);
            
            // Loaded once per call and reused for every row; names are later matched exactly with
            // ==, so case and spacing must agree with the stored category name.
            var categoryFilenetArchives = await _categoryService.ListAllAsync(applicationId, "filenet-archive-type");
            var categoryOrganizations = await _categoryService.ListAllAsync(applicationId, "ORGANIZATION");
            // Record collections come from a single page of up to 9999 nodes of type
            // filenet-record-collection, and column F is matched against those names.
            var nodeRecords = await _nodeService.GetAllAsync(applicationId, new NodeQueryModel
            {
                ApplicationId = applicationId,
                Type = "filenet-record-collection",
                PageSize = 9999,
                CurrentPage = 1
            });
            
            // Runs to the last non-blank row, so blank rows in the middle do not shorten the range
            // checked: with 2 header rows and 10 data rows and one blank between them, rows up to
            // 13 are scanned.
            var totalRow = Array.FindLastIndex(worksheet.Rows, x => !x.IsBlank) + 1;
            // Collects every non-empty code so that repeats inside the sheet can be found after
            // the loop, when all codes are known.
            var codes = new List<string>();
            // rowIndex 0 is sheet row 3, below the two header rows. If only the headers are
            // filled, totalRow is 2 and the loop does not run at all.
            for (int rowIndex = 0; rowIndex < totalRow - 2; rowIndex++)
            {
                var code = worksheet.Range[$"B{rowIndex + 3}"].Text;
                if (string.IsNullOrEmpty(worksheet.Range[$"B{rowIndex + 3}"].Text))
                {
                    worksheet.Range[$"B{rowIndex + 3}"].AddCommentIfNotNull().Text = ValidateInfo.NotEmpty;
                }
                else
                {
                    codes.Add(worksheet.Range[$"B{rowIndex + 3}"].Text);
                    // One lookup per non-empty code; a code already stored gets the same
                    // DuplicateNodeCode comment that VerifyCodeOfNodes uses for repeats within the
                    // sheet.
                    var node = await _nodeService.FindByCodeAsync(applicationId, worksheet.Range[$"B{rowIndex + 3}"].Text);
                    if (node is not null)
                    {
                        worksheet.Range[$"B{rowIndex + 3}"].AddCommentIfNotNull().Text =
                            ValidateInfo.DuplicateNodeCode;
                    }
                }

                // The title in column C is required, but its content is not checked further.
                if (string.IsNullOrEmpty(worksheet.Range[$"C{rowIndex + 3}"].Text))
                {
                    worksheet.Range[$"C{rowIndex + 3}"].AddCommentIfNotNull().Text = ValidateInfo.NotEmpty;
                }

                // Column D must name an archive-type category and column E an organization
                // category; both go through the same empty and not-found checks.
                ValidateBaseCategory(worksheet.Range[$"D{rowIndex + 3}"], categoryFilenetArchives);
                ValidateBaseCategory(worksheet.Range[$"E{rowIndex + 3}"], categoryOrganizations);

                // Column F must name one of the loaded record collections; the name is matched
                // against Name.
                ValidateNodeEntity(worksheet.Range[$"F{rowIndex + 3}"], nodeRecords?.Content);
            }
            // Runs after the loop because a code can only be called repeated once every row has
            // been read.
            VerifyCodeOfNodes(worksheet, codes);
        }

        /// <summary>
        /// An empty cell gets the NotEmpty comment and nothing more. Otherwise the text must equal
        /// some category's Name, or the cell gets a not-found message followed by the cell text.
        /// </summary>
        private static void ValidateBaseCategory(IRange range, IEnumerable<BaseCategoryEntity> categories)
        {
            if (string.IsNullOrEmpty(range.Text))
            {
                range.AddCommentIfNotNull().Text = ValidateInfo.NotEmpty;
                return;
            }

            // Exact, case-sensitive comparison, and the first category with that name wins when
            // names repeat.
            var category = categories.FirstOrDefault(x => x.Name == range.Text);
            if (category is null)
            {
                range.AddCommentIfNotNull().Text = "Không tìm thấy: " + range.Text;
            }
        }
        
        /// <summary>
        /// Same rule as ValidateBaseCategory, applied to node names instead of category names.
        /// </summary>
        private static void ValidateNodeEntity(IRange range, IEnumerable<NodeEntity>? nodes)
        {
            if (string.IsNullOrEmpty(range.Text))
            {
                range.AddCommentIfNotNull().Text = ValidateInfo.NotEmpty;
                return;
            }

            var node = nodes.FirstOrDefault(x => x.Name == range.Text);
            if (node is null)
            {
                range.AddCommentIfNotNull().Text = "Không tìm thấy: " + range.Text;
            }
        }
        

        /// <summary>
        /// Flags every row whose code occurs more than once, so all copies are marked. With codes
        /// A, B, A, both rows holding A get the DuplicateNodeCode comment and the row holding B
        /// does not.
        /// </summary>
        private void VerifyCodeOfNodes(IWorksheet worksheet, IEnumerable<string> codes)
        {
            // Groups the collected codes and keeps the groups with a count above one; when there
            // are none the sheet is left untouched.
            var duplicates = codes.GroupBy(x => x).Where(x => x.Count() >1)
                .ToList();

            if (!duplicates.Any())
            {
                return;
            }

            // From here the parameter holds only the repeated codes, one entry each.
            codes = duplicates.Select(x => x.Key).ToList();
            
            // Recomputes the same row range as ValidateFileData: from row 3 to the last non-blank
            // row.
            var totalRow = Array.FindLastIndex(worksheet.Rows, x => !x.IsBlank) + 1;
            for (int rowIndex = 0; rowIndex < totalRow - 2; rowIndex++)
            {

                if (!string.IsNullOrEmpty(worksheet.Range[$"B{rowIndex + 3}"].Text))
                {
                    
                    // Plain list lookup per row, which is enough because only the repeated codes
                    // are in the list.
                    if (codes.Contains(worksheet.Range[$"B{rowIndex + 3}"].Text))
                    {
                        worksheet.Range[$"B{rowIndex + 3}"].AddCommentIfNotNull().Text =
                            ValidateInfo.DuplicateNodeCode;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the nodes for import, all or nothing. The first row with an empty required cell
        /// (B to F), an unknown name in D, E or F, or a code already stored or repeated in the
        /// sheet makes the whole result null, which ImportByFileExcel turns into -1.
        /// </summary>
        private async Task<IEnumerable<NodeEntity>?> BuildNodeEntity(Guid applicationId, IWorksheet worksheet)
        {
            // Same three lookups as validation, loaded once for the whole sheet.
            var categoryFilenetArchives = await _categoryService.ListAllAsync(applicationId, "filenet-archive-type");
            var categoryOrganizations = await _categoryService.ListAllAsync(applicationId, "ORGANIZATION");
            var nodeRecords = await _nodeService.GetAllAsync(applicationId, new NodeQueryModel
            {
                ApplicationId = applicationId,
                Type = "filenet-record-collection",
                PageSize = 9999,
                CurrentPage = 1
            });
            
            var totalRow = Array.FindLastIndex(worksheet.Rows, x => !x.IsBlank) + 1;
            var nodes = new List<NodeEntity>();
            var codes = new List<string>();
            // Same row mapping as validation: rowIndex 0 is sheet row 3, and the loop ends at the
            // last non-blank row.
            for (int rowIndex = 0; rowIndex < totalRow - 2; rowIndex++)
            {
                // Columns B to F are required in this order; the first empty one ends the import
                // with null, without saying which row.
                if (string.IsNullOrEmpty(worksheet.Range[$"B{rowIndex + 3}"].Text))
                {
                    return null;
                }
                else
                {
                    // Codes are gathered for the existence query and the repeat check after the
                    // loop.
                    codes.Add(worksheet.Range[$"B{rowIndex + 3}"].Text);
                }
                if (string.IsNullOrEmpty(worksheet.Range[$"C{rowIndex + 3}"].Text))
                {
                    return null;
                }

                if (string.IsNullOrEmpty(worksheet.Range[$"D{rowIndex + 3}"].Text))
                {
                    return null;
                }

                if (string.IsNullOrEmpty(worksheet.Range[$"E{rowIndex + 3}"].Text))
                {
                    return null;
                }

                if (string.IsNullOrEmpty(worksheet.Range[$"F{rowIndex + 3}"].Text))
                {
                    return null;
                }

                var categoryFilenetArchive = categoryFilenetArchives
                    .FirstOrDefault(x => x.Name == worksheet.Range[$"D{rowIndex + 3}"].Text);
                var categoryOrganization = categoryOrganizations
                    .FirstOrDefault(x => x.Name == worksheet.Range[$"E{rowIndex + 3}"].Text);
                
                var nodeRecord = nodeRecords.Content?.FirstOrDefault(x => x.Name == worksheet.Range[$"F{rowIndex + 3}"].Text);
                // Column G names an optional extra record collection; when no node matches, the
                // row is still accepted and only that metadata entry is left out.
                var nodeRecordExtra = nodeRecords.Content?.FirstOrDefault(x => x.Name == worksheet.Range[$"G{rowIndex + 3}"].Text);
                // An unknown archive type, organization or record collection rejects the whole
                // sheet, not just this row.
                if (categoryFilenetArchive is null || categoryOrganization is null || nodeRecord is null)
                {
                    
                    return null;
                }

              

                // The three resolved lookups become metadata fields through ExcelHelper;
                // ShortDescription is built here with a fresh Guid id and column H's text, which
                // may be empty.
                var metadata = new List<MetaField>
                {
                    ExcelHelper.BuildMetaFieldByBaseCategory(categoryFilenetArchive, "ArchiveTypeId"),
                    ExcelHelper.BuildMetaFieldByBaseCategory(categoryOrganization, "OrganizationId"),
                    ExcelHelper.BuildMetaFieldByNodeEntity(nodeRecord, "RecordCollectionId"),
                    new()
                    {
                        Id = Guid.NewGuid(),
                        FieldName = "ShortDescription",
                        FieldValues = worksheet.Range[$"H{rowIndex + 3}"].Text
                    }
                    
                };
                if (nodeRecordExtra is not null)
                {
                    var recordExtra = ExcelHelper.BuildListFieldValueByNodeEntity(nodeRecordExtra, "RecordCollectionExtraId");
                    metadata.Add(recordExtra);
                }

                // Each row becomes a node of type filenet-record whose parent is the record
                // collection named in column F.
                nodes.Add(new NodeEntity
                {
                    ParentId = nodeRecord.Id,
                    Code = worksheet.Range[$"B{rowIndex + 3}"].Text,
                    Name = worksheet.Range[$"C{rowIndex + 3}"].Text,
                    Type = "filenet-record",
                    Description = worksheet.Range[$"I{rowIndex + 3}"].Text,
                    MetadataObj = metadata
                });
            }
            
            // One query for all the collected codes after the loop; if any of them already exists,
            // the whole sheet is rejected.
            var nodeExists  = await _nodeService.GetAllAsync(applicationId, new NodeQueryModel
            {
                Codes = codes
            });
            if (nodeExists is not null && nodeExists.Content.Any())
            {
                return null;
            }
            // Also rejects codes repeated inside the sheet: codes X, Y, X form a group X of count
            // 2, so the result is null instead of the node list.
            return nodes.GroupBy(x => x.Code).Any(x => x.Count() > 1) ? null : nodes;
        }

        /// <summary>
        /// Writes one node into the fixed layout of the detail template: the code across A2:D2,
        /// labelled values in C4 to C17, and then one centered style over A2:D18. Several groups of
        /// metadata fields are merged into a single cell each through AppendString.
        /// </summary>
        private void MapDataToSheet(ExcelFileHandler handler, NodeEntity node)
        {
            IWorksheet worksheet = handler.GetWorksheet(0);
            IStyle style = handler.CreateStyleTableRowCenter();
            // Author, keyword and publication each collect several content-metadata values, and
            // each group fills one cell.
            var author = new List<string>
            {
                node.MetadataContentObj.GetMetaFieldValue("100a"),
                node.MetadataContentObj.GetMetaFieldValue("110a"),
                node.MetadataContentObj.GetMetaFieldValue("110b")
            };
            var keyword = new List<string>()
            {
                node.MetadataContentObj.GetMetaFieldValue("300a"),
                node.MetadataContentObj.GetMetaFieldValue("300c")
            };
            var publication = new List<string>()
            {
                node.MetadataContentObj.GetMetaFieldValue("260a"),
                node.MetadataContentObj.GetMetaFieldValue("260b"),
                node.MetadataContentObj.GetMetaFieldValue("260c")
            };

            // A picture is added only when the node has an image URL. It is inserted as a link to
            // that URL, placed by the four position arguments, rather than embedded.
            if (!string.IsNullOrEmpty(node.ImageUrl))
            {
                worksheet.Pictures.AddPictureAsLink(6, 4, 12, 5, node.ImageUrl);
            }

            IRange range = worksheet.Range["A2:D2"];
            range.Text = node?.Code ?? "";
            
            range = worksheet.Range["C4"];
            range.Text = node.Name;
            
            range = worksheet.Range["C5"];
            range.Text = author.AppendString();
            
            range = worksheet.Range["C6"];
            // ArchiveTypeId and RecordCollectionId are read from MetadataObj, while most other
            // cells come from MetadataContentObj.
            range.Text = node.MetadataObj.GetMetaFieldValueTexts("ArchiveTypeId");
            
            range = worksheet.Range["C7"];
            range.Text = node.MetadataObj.GetMetaFieldValueTexts("RecordCollectionId");
            
            range = worksheet.Range["C8"];
            range.Text = node.MetadataContentObj.GetMetaFieldValueTexts("monhoc");
            
            range = worksheet.Range["C9"];
            range.Text = node.MetadataContentObj.GetMetaFieldValueTexts("Lop");
            
            range = worksheet.Range["C10"];
            range.Text = keyword.AppendString();
            
            range = worksheet.Range["C11"];
            range.Text = node.MetadataContentObj.GetMetaFieldValue("041a");
            
            range = worksheet.Range["C12:D12"];
            range.Text = node.MetadataContentObj.GetMetaFieldValue("082a");
            
            range = worksheet.Range["C13:D13"];
            range.Text = publication.AppendString();
            
            range = worksheet.Range["C14:D14"];
            range.Text = node.MetadataContentObj.GetMetaFieldValue("250a");
            
            range = worksheet.Range["C15:D15"];
            // RecordNumber sits between fixed text before and after it; when the field is empty,
            // the cell still shows that text with nothing in between.
            range.Text = "Có " + node.MetadataObj.GetMetaFieldValue("RecordNumber") + " tài liệu";
            
            range = worksheet.Range["C16:D16"];
            range.Text = node.MetadataObj.GetMetaFieldValue("ShortDescription");
            
            range = worksheet.Range["C17:D17"];
            // A null description becomes empty, and HTML markup is turned into plain text before
            // it is written.
            range.Text = (node.Description ?? "").ConvertHtmlToPlainText();
            
            // Applied after all values are written, so the whole block A2:D18, row 18 included,
            // ends up with the one centered style.
            range = worksheet.Range["A2:D18"];
            range.CellStyle = style;
        }
        /// <summary>
        /// Exports every search result as a register-style sheet. The search runs before the try,
        /// so a search failure reaches the caller unwrapped and no virtual file is created.
        /// </summary>
        public async Task<MemoryStream> GetFileExcelIndividual(Guid applicationId, FileSearchQueryModel queryModel)
        {
            var templateFile = Path.Combine(ExcelFlowConstants.FolderPath, "TemplateCatalogingIndividual.xlsx");
            var virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, $"Virtual_{Guid.NewGuid()}_TemplateCatalogingIndividual.xlsx");
            var nodes = await GetSearchDocument(applicationId, queryModel);
            ExcelFileHandler? handler = null;
            try
            {
                // Each export copies the template to a "virtual" file named with a new Guid, so two
                // exports of the same kind running at once each have their own.
                File.Copy(templateFile, virtualFile, true);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();
                // Awaited because the mapping may load a parent node for each row that lacks a
                // publication place.
                await MapDataToSheetIndividual(applicationId, handler, nodes);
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
        /// Same flow as the Excel register export, but for a Word table built by BuildWordOrder; as
        /// there, the search runs before the try.
        /// </summary>
        public async Task<MemoryStream> GetFileWordIndividual(Guid applicationId, FileSearchQueryModel queryModel)
        {
            var templateFile =
                Path.Combine(ExcelFlowConstants.FolderPath,
                    "TemplateIndividual.docx");
            var virtualFile =
                Path.Combine(ExcelFlowConstants.FolderPath,
                    $"virtual_{Guid.NewGuid()}_TemplateIndividual.docx");
            var nodes = await GetSearchDocument(applicationId, queryModel);
            WordFileHandler? handler = null;
            try
            {
                File.Copy(templateFile, virtualFile, true);
                handler = new WordFileHandler(virtualFile, FileMode.Open);
                // BuildWordOrder contains no await, so its work is finished by the time the call
                // returns and the document is saved next.
                BuildWordOrder(handler, nodes);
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
        /// Replaces the template's first section with a new section holding one table. The table
        /// has items.Count + 2 rows and 6 columns: row 0 merged into a centered title, row 1
        /// bold-coloured headings, then one row per item in list order. With 3 items it has 5 rows.
        /// </summary>
        public virtual async Task BuildWordOrder(WordFileHandler handler, List<NodeFullResponseModel> items)
        {
            handler.DefaultConfigureWord();

            //Get the Word document.
            WordDocument document = handler.GetDocument();
            // Removes the template's first section before adding a fresh one, so the template must
            // contain at least one section.
            document.Sections.RemoveAt(0);

            //Add a section to the document.
            WSection section = document.AddSection() as WSection;

            //Create table style with custom formatting
            WParagraphStyle tableStyle = document.AddParagraphStyle("Default") as WParagraphStyle;
            // These font and spacing settings belong to the paragraph style named Default that was
            // just added; the cell paragraphs below set only their own font size.
            tableStyle.CharacterFormat.FontName = "TimesNewRoman";
            tableStyle.CharacterFormat.FontSize = 14f;
            tableStyle.ParagraphFormat.BeforeSpacing = 0f;
            tableStyle.ParagraphFormat.AfterSpacing = 8f;
            tableStyle.ParagraphFormat.LineSpacing = 13.8f;

            //Add the table to the empty section of the document.
            IWTable table = section.AddTable();

            //Specifies the total number of cells and rows. 
            table.ResetCells(items.Count + 2, 6);

            //Merge all cells of the first row.
            table.ApplyHorizontalMerge(0, 0, 5);

            IWParagraph titleParagraph = (table[0, 0]).AddParagraph();
            titleParagraph.AppendText("Danh sách tài liệu mất và hư hỏng")
                .CharacterFormat.FontSize = 14f; // set font to 14pt
            table[0, 0].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
            titleParagraph.ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;


            (table[1, 0]).AddParagraph().AppendText("Số ĐKCB").CharacterFormat.FontSize = 14f; // set font to 14pt
            (table[1, 1]).AddParagraph().AppendText("Nhan đề").CharacterFormat.FontSize = 14f; // set font to 14pt
            (table[1, 2]).AddParagraph().AppendText("Năm xuất bản").CharacterFormat.FontSize = 14f; // set font to 14pt
            (table[1, 3]).AddParagraph().AppendText("Nhà xuát bản").CharacterFormat.FontSize = 14f; // set font to 14pt
            (table[1, 4]).AddParagraph().AppendText("KH phân loại").CharacterFormat.FontSize = 14f; // set font to 14pt
            (table[1, 5]).AddParagraph().AppendText("Kiểu tài liệu").CharacterFormat.FontSize = 14f; // set font to 14pt
            
           
            // Heading row: 20 points high, dark blue background, and text centered both ways in
            // all six cells.
            table.Rows[1].Height = 20;
            for (int j = 0; j < 6; j++)
            {
                table[1, j].CellFormat.BackColor = Syncfusion.Drawing.Color.DarkBlue;
                table[1, j].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
                table[1, j].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;
            }

            // Item rows start at table row 2, after the title and heading rows.
            int i = 2;
            foreach (var item in items)
            {
                // Year comes from 260c, publisher from 260b, and the classification cell joins
                // 082a and 082b with a slash; the slash is written even when either part is empty.
                var metadata260C = ExcelHelper.GetFieldValue(item.MetadataContentObj, "260c");
                var metadata260B = ExcelHelper.GetFieldValue(item.MetadataContentObj, "260b");
                var classification = ExcelHelper.GetFieldValue(item.MetadataContentObj, "082a") + "/" + ExcelHelper.GetFieldValue(item.MetadataContentObj, "082b");
                
                (table[i, 0]).AddParagraph().AppendText(item.Code);
                (table[i, 1]).AddParagraph().AppendText(item.Name);
                (table[i, 2]).AddParagraph().AppendText(metadata260C);
                (table[i, 3]).AddParagraph().AppendText(metadata260B);
                (table[i, 4]).AddParagraph().AppendText(classification);
                (table[i, 5]).AddParagraph().AppendText(ExcelHelper.GetFieldValue(item.MetadataContentObj, "9520") == "true" ? "Tài liệu sẵn sàng cho mượn" : "Tài liệu không sẵn sàng cho mượn");
                i++;
            }


        }

      
        /// <summary>
        /// Left 0.75, right 0.25, top and bottom 0, header and footer 0.3, with the page content
        /// centered vertically.
        /// </summary>
        private void SetNarrowMargins(IWorksheet worksheet)
        {
            worksheet.PageSetup.LeftMargin = 0.75;
            worksheet.PageSetup.RightMargin = 0.25;
            worksheet.PageSetup.TopMargin = 0;
            worksheet.PageSetup.BottomMargin = 0;
            worksheet.PageSetup.HeaderMargin = 0.3;
            worksheet.PageSetup.FooterMargin = 0.3;
            worksheet.PageSetup.CenterVertically = true;
        }

        
        /// <summary>
        /// Lays out a register: every 25 records get a block made of a year line plus two heading
        /// rows, then one row per record across columns A to L. Tracing it: the block header fills
        /// rows 1 to 3 and records 0 to 24 fill rows 4 to 28. At record 25 a page break is added at
        /// row 29, the next header fills rows 29 to 31 and data resumes at row 32.
        /// </summary>
        private async Task MapDataToSheetIndividual(Guid applicationId, ExcelFileHandler handler, List<NodeFullResponseModel> content)
        {
            IWorksheet worksheet = handler.GetWorksheet(0);
            IStyle style = handler.CreateStyleTableRowCenter();
            IStyle leftStyle = handler.CreateStyleTableRowLeft();
            // Both styles are set to 14 points once, before any cell uses them.
            style.Font.Size = 14;
            leftStyle.Font.Size = 14;
            var customColor = Color.FromArgb(67, 90, 219);

            // Thiết lập biên độ cho worksheet
            SetNarrowMargins(worksheet);

            

            int startRow = 1;
            var currentRow = startRow;
            for (int i = 0; i < content.Count; i++)
            {
                // i % 25 == 0 opens a new block; the first block gets no page break, so the sheet
                // starts on the first row without one.
                if (i % 25 == 0)
                {
                    if (i > 0)
                    {
                        worksheet.HPageBreaks.Add(worksheet.Range[currentRow, 1]);
                    }
                    
                    var headerRow = currentRow;
                    // The block's first row carries only a bold, 14-point, centered year label in
                    // column B.
                    worksheet.Range[headerRow, 2].Text = "NĂM 20..";
                    worksheet.Range[headerRow, 2].CellStyle.Font.Bold = true;
                    worksheet.Range[headerRow, 2].CellStyle.Font.Size = 14;
                    worksheet.Range[headerRow, 2].CellStyle.Font.FontName = "TimesNewRoman";
                    worksheet.Range[headerRow, 2].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;

                    var range = worksheet.Range[headerRow + 1, 1, headerRow + 2, 1];
                    range.Merge();
                    range.Text = "Ngày vào sổ";
                    range.CellStyle = style;
                    range.CellStyle.Font.Color = ExcelKnownColors.White;
                    range.CellStyle.Color = customColor;
                    range.CellStyle.Font.Bold = true;

                    var range2 = worksheet.Range[headerRow + 1, 2, headerRow + 2, 2];
                    range2.Merge();
                    range2.Text = "Số thứ tự";
                    range2.CellStyle = style;
                    range2.CellStyle.Font.Color = ExcelKnownColors.White;
                    range2.CellStyle.Color = customColor;
                    range2.CellStyle.Font.Bold = true;

                    var range3 = worksheet.Range[headerRow + 1, 3, headerRow + 2, 3];
                    range3.Merge();
                    range3.Text = "TÁC GIẢ VÀ TÊN SÁCH";
                    range3.CellStyle = style;
                    range3.CellStyle.Font.Color = ExcelKnownColors.White;
                    range3.CellStyle.Color = customColor;
                    range3.CellStyle.Font.Bold = true;

                    var range4 = worksheet.Range[headerRow + 1, 4, headerRow + 1, 6];
                    range4.Merge();
                    range4.Text = "KIỂM KÊ";
                    range4.CellStyle = style;
                    range4.CellStyle.Font.Color = ExcelKnownColors.White;
                    range4.CellStyle.Color = customColor;
                    range4.CellStyle.Font.Bold = true;

                    var range4a = worksheet.Range[headerRow + 2, 4];
                    range4a.Text = "20..";
                    range4a.CellStyle = style;
                    range4a.CellStyle.Font.Color = ExcelKnownColors.White;
                    range4a.CellStyle.Color = customColor;
                    range4a.CellStyle.Font.Bold = true;

                    var range4b = worksheet.Range[headerRow + 2, 5];
                    range4b.Text = "20..";
                    range4b.CellStyle = style;
                    range4b.CellStyle.Font.Color = ExcelKnownColors.White;
                    range4b.CellStyle.Color = customColor;
                    range4b.CellStyle.Font.Bold = true;

                    var range4c = worksheet.Range[headerRow + 2, 6];
                    range4c.Text = "20..";
                    range4c.CellStyle = style;
                    range4c.CellStyle.Font.Color = ExcelKnownColors.White;
                    range4c.CellStyle.Color = customColor;
                    range4c.CellStyle.Font.Bold = true;

                    var range5 = worksheet.Range[headerRow + 1, 7, headerRow + 1, 8];
                    range5.Merge();
                    range5.Text = "XUẤT BẢN";
                    range5.CellStyle = style;
                    range5.CellStyle.Font.Color = ExcelKnownColors.White;
                    range5.CellStyle.Color = customColor;
                    range5.CellStyle.Font.Bold = true;

                    var range6 = worksheet.Range[headerRow + 2, 7];
                    range6.Text = "Nơi";
                    range6.CellStyle = style;
                    range6.CellStyle.Font.Color = ExcelKnownColors.White;
                    range6.CellStyle.Color = customColor;
                    range6.CellStyle.Font.Bold = true;

                    var range7 = worksheet.Range[headerRow + 2, 8];
                    range7.Text = "Năm";
                    range7.CellStyle = style;
                    range7.CellStyle.Font.Color = ExcelKnownColors.White;
                    range7.CellStyle.Color = customColor;
                    range7.CellStyle.Font.Bold = true;

                    var range8 = worksheet.Range[headerRow + 1, 9, headerRow + 2, 9];
                    range8.Merge();
                    range8.Text = "GIÁ TIỀN";
                    range8.CellStyle = style;
                    range8.CellStyle.Font.Color = ExcelKnownColors.White;
                    range8.CellStyle.Color = customColor;
                    range8.CellStyle.Font.Bold = true;

                    var range9 = worksheet.Range[headerRow + 1, 10, headerRow + 2, 10];
                    range9.Merge();
                    range9.Text = "Số vào sổ TQ";
                    range9.CellStyle = style;
                    range9.CellStyle.Font.Color = ExcelKnownColors.White;
                    range9.CellStyle.Color = customColor;
                    range9.CellStyle.Font.Bold = true;

                    var range10 = worksheet.Range[headerRow + 1, 11, headerRow + 2, 11];
                    range10.Merge();
                    range10.Text = "Môn loại";
                    range10.CellStyle = style;
                    range10.CellStyle.Font.Color = ExcelKnownColors.White;
                    range10.CellStyle.Color = customColor;
                    range10.CellStyle.Font.Bold = true;

                    var range11 = worksheet.Range[headerRow + 1, 12, headerRow + 2, 12];
                    range11.Merge();
                    range11.Text = "Phụ chú";
                    range11.CellStyle = style;
                    range11.CellStyle.Font.Color = ExcelKnownColors.White;
                    range11.CellStyle.Color = customColor;
                    range11.CellStyle.Font.Bold = true;

                    
                    // Skips the year line and the two heading rows, so the first record of a block
                    // lands three rows below the block start.
                    currentRow += 2 +1;
                }

                var metadataProperty952D = content[i].MetadataObj.FirstOrDefault(x => x.FieldName == "952d");
                // A record without 952d gets an empty date cell; a 952d that does not parse
                // throws, and that failure aborts the whole export.
                DateTime? date952d = string.IsNullOrEmpty(metadataProperty952D?.FieldValues) ? null : DateTime.Parse(metadataProperty952D.FieldValues);
                // DateTime.Parse reads the stored text using the server's current culture, and the
                // cell then shows it as dd/MM/yyyy.
                var date = date952d?.ToString("dd/MM/yyyy") ?? string.Empty;
                worksheet.Range[currentRow, 1].Text = date;
                worksheet.Range[currentRow, 1].CellStyle = style;
                var code = content[i].Code;
                worksheet.Range[currentRow, 2].Text = code.ToUpper();
                worksheet.Range[currentRow, 2].CellStyle = style;
                var metadataProperty100A = content[i].MetadataContentObj
                    .FirstOrDefault(x => x.FieldName == "100a")?.FieldValues ?? string.Empty;
                var metadataProperty245A = content[i].MetadataContentObj
                    .FirstOrDefault(x => x.FieldName == "245a")?.FieldValues ?? string.Empty;
                var metadataProperty245B = content[i].MetadataContentObj
                    .FirstOrDefault(x => x.FieldName == "245b")?.FieldValues ?? string.Empty;

                var metadataProperty245N = content[i].MetadataContentObj
                    .FirstOrDefault(x => x.FieldName == "245n")?.FieldValues ?? string.Empty;


                // The first entry is the upper-cased 100a author and the rest are title parts.
                // With 100a nguyen a, 245a Toan, an empty 245b and 245n Tap 1, the entry reads
                // NGUYEN A. Toan Tap 1, and with an empty 100a it is just the title.
                var author = new List<string>
                {
                    metadataProperty100A.ToUpper(),
                    metadataProperty245A,
                    metadataProperty245B,
                    metadataProperty245N
                    
                };

                var authorName = author.FirstOrDefault();

                // Empty title parts are dropped before joining, so no doubled spaces appear inside
                // the title.
                var titleParts = author.Skip(1).Where(s => !string.IsNullOrEmpty(s));
                var title = string.Join(" ", titleParts);

                var entry = string.IsNullOrEmpty(authorName) ? title : authorName + ". " + title;

                // Long entries are shortened by TruncateText before being written to column C.
                worksheet.Range[currentRow, 3].Text = TruncateText(entry, (int)worksheet.Range[currentRow, 3].ColumnWidth);
                worksheet.Range[currentRow, 3].CellStyle = leftStyle;
                // Columns D to F get the bordered style but stay empty in every data row.
                worksheet.Range[currentRow, 4].CellStyle = style;
                worksheet.Range[currentRow, 5].CellStyle = style;
                worksheet.Range[currentRow, 6].CellStyle = style;
                var publicationPlace = content[i].MetadataContentObj
                    .FirstOrDefault(x => x.FieldName == "260a")?.FieldValues;

                // A parent lookup is made only when this record has no 260a and does have a
                // ParentId.
                if (string.IsNullOrEmpty(publicationPlace) && content[i].ParentId.HasValue)
                {
                    // Falls back to the parent's 260a when this record has none and has a parent;
                    // the parent is loaded per row.
                    var parentNode = await _nodeService.FindAsync(applicationId, content[i].ParentId.Value);
                    publicationPlace = parentNode.MetadataContentObj
                        .FirstOrDefault(x => x.FieldName == "260a")?.FieldValues;
                }
                worksheet.Range[currentRow, 7].Text = publicationPlace;
                worksheet.Range[currentRow, 7].CellStyle = leftStyle;
                
                var publicationYear = content[i].MetadataContentObj
                    .FirstOrDefault(x => x.FieldName == "260c")?.FieldValues;
                
                worksheet.Range[currentRow, 8].Text = publicationYear;
                worksheet.Range[currentRow, 8].CellStyle = style;
                var price = content[i].MetadataContentObj
                    .FirstOrDefault(x => x.FieldName == "020c")?.FieldValues;
                
                worksheet.Range[currentRow, 9].Text = price;
                worksheet.Range[currentRow, 9].CellStyle = style;

                worksheet.Range[currentRow, 10].CellStyle = style;
                
                var category = content[i].MetadataContentObj
                    .FirstOrDefault(x => x.FieldName == "082a")?.FieldValues;

                // The class number comes from 082a, or from KHPhanLoai when 082a is empty, and
                // keeps only the first three digits. For example 823.92 gives 823.
                var categoryData = string.IsNullOrEmpty(category)
                    ? ExtractNumbers(content[i].MetadataContentObj
                        .FirstOrDefault(x => x.FieldName == "KHPhanLoai")?.FieldValues)
                    : ExtractNumbers(category);
                
                worksheet.Range[currentRow, 11].Text = categoryData;
                worksheet.Range[currentRow, 11].CellStyle = style;
                worksheet.Range[currentRow, 12].CellStyle = style;

                // Every fifth record row is bold: i = 4, 9, 14 and so on, counted across the whole
                // list rather than per block.
                if ((i + 1) % 5 == 0)
                {
                    worksheet.Range[currentRow, 1, currentRow, 12].CellStyle.Font.Bold = true;
                }

                currentRow++;
            }

            // Cài đặt vùng in và chia trang
            if (currentRow > startRow)
            {
                // Printing covers A1 to the last written row, one page wide with the height
                // unconstrained, landscape. With no records, currentRow stays 1 and none of this
                // page setup is applied.
                worksheet.PageSetup.PrintArea = $"A1:L{currentRow - 1}";
                worksheet.PageSetup.FitToPagesWide = 1;
                worksheet.PageSetup.FitToPagesTall = 0;
                worksheet.PageSetup.PaperSize = ExcelPaperSize.A4TransversePaper;
                worksheet.PageSetup.Orientation = ExcelPageOrientation.Landscape;
                
            }
            // Every row the sheet reports gets height 38, including the year and heading rows.
            foreach (var row in worksheet.Rows)
            {
                row.RowHeight= 38;
            }
        }
        /// <summary>
        /// Keeps only the digits of the input and returns at most the first three. An empty or null
        /// input gives 0, while a non-empty input with no digits gives an empty string.
        /// </summary>
        private string ExtractNumbers(string input)
        {
            if (!string.IsNullOrEmpty(input))
            {
                string numbers = new string(input.Where(char.IsDigit).ToArray());
                return numbers.Length <= 3 ? numbers : numbers.Substring(0, 3);
            }

            return "0";
        }

        // Hàm để rút gọn văn bản
        private string TruncateText(string text, int columnWidth)
        {
            // maxChars is 500 / 7 = 71 by integer division. Text of up to 71 characters, or empty
            // text, is returned unchanged; longer text keeps its first 66 characters plus three
            // dots, 69 characters in all.
            int maxWidth = 500; // Chiều rộng tối đa
            int charWidth = 7; // Chiều rộng trung bình của mỗi ký tự
            int maxChars = maxWidth / charWidth;

            if (string.IsNullOrEmpty(text) || text.Length <= maxChars)
                return text;

            return text.Substring(0, maxChars - 5) + "..."; // Thêm "..." để chỉ ra rằng văn bản bị rút gọn
        }

        /// <summary>
        /// Exports the search results as a cataloging sheet. Like the other list exports it copies
        /// its template to a Guid-named virtual file. The category list, the record collections and
        /// the search are all loaded before the try, so their failures reach the caller unwrapped.
        /// </summary>
        public async Task<MemoryStream> GetFileExcelCataloging(Guid applicationId, string rootPath, string fileName,
            FileSearchQueryModel queryModel)
        {
            var templateFile =
                Path.Combine(ExcelFlowConstants.FolderPath, "TemplateCatalogingExcel.xlsx");
            var virtualFile =
                Path.Combine(ExcelFlowConstants.FolderPath, $"Virtual_{Guid.NewGuid()}_TemplateCatalogingExcel.xlsx");
            var fileTypes = await _categoryService.ListAllAsync(applicationId, "filenet-archive-type");
            // Record collections are loaded as a single page of up to 9999 nodes of type
            // filenet-record-collection.
            var responseNode = await _nodeService.ListAllAsync(applicationId, new NodeQueryModel
            {
                ApplicationId = applicationId,
                Type = "filenet-record-collection",
                CurrentPage = 1,
                PageSize = 9999
            });
            
            var searchDocuments = await GetSearchDocument (applicationId, queryModel);
            ExcelFileHandler? handler = null;
            try
            {
                File.Copy(templateFile, virtualFile, true);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();
                // This goes to the MapDataToSheet overload that takes a list of documents, not the
                // single-node one used by GetFileExcel.
                MapDataToSheet(handler, searchDocuments, fileTypes.ToList(), responseNode.ToList());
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
        /// method lấy dữ liệu
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        private async Task<List<NodeFullResponseModel>> GetSearchDocument(Guid applicationId,
            FileSearchQueryModel queryModel)
        {
            // Resets the caller's query model to page 1 with 250 results per page, so the caller's
            // own paging values are overwritten. The loop counter runs up to that same PageSize,
            // which caps the gathering at 250 pages of 250 results, 62,500 in all.
            queryModel.CurrentPage = 1;
            queryModel.PageSize = 250;
            List<NodeFullResponseModel> searchDocuments = new List<NodeFullResponseModel>();
            for (int i = 1; i <= queryModel.PageSize; i++)
            {
                // A page that throws stops the export: the error reaches the caller rather than
                // an export built from part of the data.
                try
                {
                    var pagination = await _librarySearchService.FilterAsync(applicationId, queryModel, false);
                    // When the search returns null, nothing is added and CurrentPage stays the
                    // same for the next pass.
                    if (pagination is not null)
                    {
                        // An empty page is taken as the end of the results, and everything
                        // gathered so far is returned.
                        if (pagination.Content.Count() == 0)
                        {
                            return searchDocuments;
                        }

                             
                        searchDocuments.AddRange(pagination.Content);
                        // The page number advances only after a page's results have been added.
                        queryModel.CurrentPage++;
                    }
                }
                catch
                {
                    throw;
                }
            }

            return searchDocuments;
        }


        #region Hàm map dữ liệu cho Cataloging Excel

        /// <summary>
        /// Writes one row per document from row 2 down, under the template's first row. Column A
        /// holds the 1-based sequence number, B the title, C the author, D the publication and E a
        /// count of child folders read from the file-management database.
        /// </summary>
        private void MapDataToSheet(ExcelFileHandler handler, List<NodeFullResponseModel> content,
            List<BaseCategoryEntity> baseCategories, List<NodeEntity> nodeEntities)
        {
            IWorksheet worksheet = handler.GetWorksheet(0);
            IStyle style = handler.CreateStyleTableRowCenter();
            IStyle leftStyle = handler.CreateStyleTableRowLeft();
            for (int i = 0; i < content.Count; i++)
            {
                worksheet.Range[i + 2, 1].Text = $"{i + 1}".ToUpper();
                worksheet.Range[i + 2, 1].CellStyle = style;

                // string.Join writes a missing field as an empty string, so 245a Toan, no 245b and
                // 245n 1 give Toan and 1 separated by two spaces.
                var keyword = new List<string>()
                {
                    content[i].MetadataContentObj
                        .FirstOrDefault(x => x.FieldName == "245a")?.FieldValues,
                    content[i].MetadataContentObj
                        .FirstOrDefault(x => x.FieldName == "245b")?.FieldValues,
                    content[i].MetadataContentObj
                        .FirstOrDefault(x => x.FieldName == "245n")?.FieldValues
                };
                
                var keywordText = string.Join(" ", keyword);

                var keywordList = new List<string>()
                {
                   keywordText
                };
                
                
                worksheet.Range[i + 2, 2].Text = keywordList.AppendString();
                worksheet.Range[i + 2, 2].CellStyle = leftStyle;

                
                // Four fields are passed to AppendString, and its result fills the author cell.
                var author = new List<string>
                {
                    content[i].MetadataContentObj.FirstOrDefault(x => x.FieldName == "100a")?.FieldValues,
                    content[i].MetadataContentObj.FirstOrDefault(x => x.FieldName == "110a")?.FieldValues,
                    content[i].MetadataContentObj.FirstOrDefault(x => x.FieldName == "110b")?.FieldValues,
                    content[i].MetadataContentObj.FirstOrDefault(x => x.FieldName == "245c")?.FieldValues
                };
                worksheet.Range[i + 2, 3].Text = author.AppendString();
                worksheet.Range[i + 2, 3].CellStyle = style;



                var publication = new List<string>()
                {
                    content[i].MetadataContentObj.FirstOrDefault(x => x.FieldName == "260a")?.FieldValues,
                    content[i].MetadataContentObj.FirstOrDefault(x => x.FieldName == "260b")?.FieldValues,
                    content[i].MetadataContentObj.FirstOrDefault(x => x.FieldName == "260c")?.FieldValues
                };
                
                // Place, publisher and year are joined with single spaces; like the title, missing
                // parts leave extra spaces.
                var publicationText = string.Join(" ", publication);
                var publicationList = new List<string>()
                {
                  publicationText
                };
                
                worksheet.Range[i + 2, 4].Text = publicationList.AppendString();
                worksheet.Range[i + 2, 4].CellStyle = style;

                // A new connection is opened for each document; Dapper opens the closed connection
                // for the query, and the using block disposes it after the row is written.
                using (SqlConnection connection =
                       new SqlConnection(_configuration["FileMngDBSettings:ConnectionString"] ?? ""))
                {
                    // Counts the VirtualFolders rows whose ParentId equals this document's Id; the
                    // Id goes in as a query parameter.
                    var countInFolder = connection.QueryFirst<int>(
                        "SELECT  COUNT (*)  FROM [VirtualFolders] WHERE ParentId=@ParentId",
                        new { ParentId = content[i].Id });

                    
                    // Writes the same count twice, on two lines of one cell, after two different
                    // labels.
                    worksheet.Range[i + 2, 5].Text = $"Tổng số tài liệu: {countInFolder}" + " \n - Xếp giá/Sẵn sàng cho mượn:" + countInFolder;
                    worksheet.Range[i + 2, 5].CellStyle = leftStyle;
                }
            }

            // Runs after every row is filled, so rows holding the two-line count cell grow to fit
            // their text.
            worksheet.UsedRange.AutofitRows();
        }

        #endregion
        
        
        /// <summary>
        /// Exports the search results into the Word cataloging template, filled by
        /// MapDataToSheetWord. The search runs before the try, so its failures reach the caller
        /// unwrapped.
        /// </summary>
        public async Task<MemoryStream> GetFileWordCataloging(Guid applicationId, string rootPath, string fileName,
            FileSearchQueryModel queryModel)
        {
            var templateFile =
                Path.Combine(ExcelFlowConstants.FolderPath, "TemplateCatalogingWord.docx");
            var virtualFile =
                Path.Combine(ExcelFlowConstants.FolderPath, $"Virtual_{Guid.NewGuid()}_TemplateCatalogingWord.docx");

            var searchDocuments = await GetSearchDocument(applicationId, queryModel);  
            WordFileHandler? handler = null;
           try
            {
                File.Copy(templateFile, virtualFile, true);
                handler = new WordFileHandler(virtualFile, FileMode.Open);
                MapDataToSheetWord(handler, searchDocuments);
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
        /// For each field name in the order given, takes the first metadata entry with that name.
        /// When its value is non-empty, it adds the prefix, the value and the suffix, leaving out
        /// empty ones, and joins everything with single spaces. With 260a holding value Paris and
        /// suffix a colon, and 260c missing, the result is Paris followed by a space and the colon.
        /// </summary>
        private static string GetConcatenatedMetadata(List<MetaField> metadataList, List<string> fields)
        {
            var values = new List<string>();
            foreach (var field in fields)
            {
                var metadata = metadataList.FirstOrDefault(x => x.FieldName == field);
                // An entry whose value is empty adds nothing, not even its prefix or suffix.
                if (metadata != null && !string.IsNullOrEmpty(metadata.FieldValues))
                {
                    if (!string.IsNullOrEmpty(metadata.PrefixValue))
                    {
                        values.Add(metadata.PrefixValue);

                    }

                    if (!string.IsNullOrEmpty(metadata.FieldValues))
                    {
                        values.Add(metadata.FieldValues);

                    }

                    if (!string.IsNullOrEmpty(metadata.SuffixValue))
                    {
                        values.Add(metadata.SuffixValue);

                    }
                }
            }

            return string.Join(" ", values);
        }
        /// <summary>
        /// Exports an excerpt version of the Word cataloging document, filled by
        /// MapDataToSheetExcerptWord. The search runs before the try, and the virtual copy is
        /// deleted in finally.
        /// </summary>
        public async Task<MemoryStream> GetExcerptFileWordCataloging(Guid applicationId, FileSearchQueryModel queryModel)
        { 
            var templateFile =
                Path.Combine(ExcelFlowConstants.FolderPath, "TemplateCatalogingWord.docx");
            // Uses the same template as the full Word cataloging export, copied to a virtual path
            // of this call's own.
            var virtualFile =
                Path.Combine(ExcelFlowConstants.FolderPath, $"Virtual_{Guid.NewGuid()}_TemplateCatalogingWord.docx");
           

            var searchDocuments = await GetSearchDocument(applicationId, queryModel); 
            WordFileHandler? handler = null;
            
            try
            {
                File.Copy(templateFile, virtualFile, true);
                handler = new WordFileHandler(virtualFile, FileMode.Open);
                MapDataToSheetExcerptWord(handler, searchDocuments);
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
        
        
    }
    
}
