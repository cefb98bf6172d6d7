/*
 * Exports library catalog nodes to an Excel workbook built from a template, and imports nodes back
 * from a workbook of the same layout. Export pages through the library search service and writes
 * one sheet row per node, combining several metadata subfields into each of columns A to K. Import
 * stores the upload as a local file and queues a Hangfire job. That job reads the rows into
 * NodeEntity objects, gives each one a code from the "catalog-management" sequence, saves them in
 * batches and queues a search-index job per node. Both directions assume two header rows with data
 * from row 3, so a column change must be made in both mappers.
 */
using Hangfire;
using Microsoft.AspNetCore.Http;
using GALREVAN.IndexedFileService.Business.Personalization;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Common;
using GALREVAN.FileManagementService.Common.Constants.Metadata;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Extensions;
using GALREVAN.Framework.DB.Queries;
using GALREVAN.Framework.Entities.Abstract;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Framework.Entities.Metadata.Enums;
using GALREVAN.Framework.Hangfire;
using GALREVAN.VelneRenDigitization.ExtendBusiness.Handlers;
using GALREVAN.SLibrary.Business.Node.FilenetRecord.Interceptors;
using GALREVAN.SLibrary.ExcelFlow.Business.Constants;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.BaseCategory.Business;
using GALREVAN.BaseService.Business.Sequence;
using GALREVAN.SLibrary.Business.SearchServices;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;


namespace GALREVAN.SLibrary.ExtendBusiness.ImportExportNews
{
    public class LibraryNodeImportExportService : ILibraryNodeImportExportService
    {
        /// <summary>
        /// Number of nodes passed to each SaveAsync call. The import loop advances its offset by
        /// this amount.
        /// </summary>
        private const int ImportBatchSize = 100;
        private readonly IFilePathProvider _filePathProvider;
        private readonly INodeService _nodeService;
        private readonly IBaseCategoryRepository _baseCategoryRepository;
        private readonly ILibrarySearchService _librarySearchService;
        private readonly ISequenceService _sequenceService;
        public LibraryNodeImportExportService(IFilePathProvider filePathProvider,
            INodeService nodeService,
            IBaseCategoryRepository baseCategoryRepository,
            ILibrarySearchService librarySearchService,
                ISequenceService sequenceService)
        {
            _filePathProvider = filePathProvider;
            _nodeService = nodeService;
            _baseCategoryRepository = baseCategoryRepository;
            _librarySearchService = librarySearchService;
            _sequenceService = sequenceService;
        }

        /// <summary>
        /// Runs the whole export before returning, so the response is already finished and carries
        /// the download URL. The random GUID in the name keeps concurrent exports from writing to
        /// the same file.
        /// </summary>
        public async Task<JobResponse> ExportAsync(Guid applicationId, FileSearchQueryModel queryModel, bool force)
        {
            var fileName = $"bien_muc_{Guid.NewGuid().ToString().ToLower()}.xlsx";
            var exportPath = _filePathProvider.GetFilePath(applicationId, fileName);
            var downloadUrl = _filePathProvider.GetFileUrl(applicationId, fileName);
            await this.ExportJobAsync(applicationId, exportPath, queryModel);
            return await Task.FromResult(JobResponse.CreateFinishResponse("ExportNodes", "0", downloadUrl));
        }

        /// <summary>
        /// Works on a temporary copy of the template so the template itself is never modified. The
        /// filled workbook is written to exportPath. Any failure is rethrown as an
        /// ArgumentException with the same message. The finally block disposes the handler before
        /// deleting the temp copy, whether or not the export succeeded.
        /// </summary>
        public async Task ExportJobAsync(Guid applicationId, string exportPath, FileSearchQueryModel queryModel)
        {
            var nodes = await GetAllNodes(applicationId, queryModel);

            var tempFilename = $"virtual-node-export-{Guid.NewGuid()}.xlsx";
            var tempPath = _filePathProvider.GetFilePath(applicationId, tempFilename);
            var exportTemplateFilename = $"NodeExportTemplate.xlsx";
            var exportTemplatePath = Path.Combine(ExcelFlowConstants.FolderPath, exportTemplateFilename);

            ExcelFileHandler excelFileHandler = null;
            try
            {
                File.Copy(exportTemplatePath, tempPath, true);

                excelFileHandler = new ExcelFileHandler(tempPath, FileMode.Open);
                excelFileHandler.DefaultConfigureExcel();

                if (nodes == null) return;

                this.MapDataToSheet(excelFileHandler, nodes);
                var stream = excelFileHandler.SaveMemoryStream();
                using var fileStream = new FileStream(exportPath, FileMode.Create);
                stream.CopyTo(fileStream);
            }
            catch (Exception exc)
            {
                throw new ArgumentException(exc.Message, exc);
            }
            finally
            {
                excelFileHandler?.Dispose();
                File.Delete(tempPath);
            }
        }

        /// <summary>
        /// Changes the caller's queryModel in place by fixing PageSize at 50 and stepping
        /// CurrentPage. At most 200 pages are read, so an export holds at most 10,000 nodes.
        /// Reading stops at the first null or empty page.
        /// </summary>
        private async Task<List<NodeFullResponseModel>> GetAllNodes(Guid applicationId, FileSearchQueryModel queryModel)
        {
            queryModel.CurrentPage = 1;
            queryModel.PageSize = 50;
            var page = await _librarySearchService.FilterAsync(applicationId, queryModel, false);

            List<NodeFullResponseModel> nodes = new List<NodeFullResponseModel>();
            for (int currentPage = 1; currentPage <= 200; currentPage++)
            {
                queryModel.CurrentPage = currentPage;
                page = await _librarySearchService.FilterAsync(applicationId, queryModel, false);
                if (page?.Content == null || !page.Content.Any()) break;
                nodes.AddRange(page.Content);

            }

            return nodes;
        }

        /// <summary>
        /// Node index i is written to sheet row i + 3, below the two header rows. Column A gets the
        /// running number i + 1, so the third node (index 2) lands on row 5 numbered 3.
        /// </summary>
        private void MapDataToSheet(ExcelFileHandler handler, List<NodeFullResponseModel> nodes)
        {
            //ANH XẠ DỮ LIỆU VỚI TỪNG VỊ TRI//
            var sheet = handler.GetWorksheet(0);

            for (int rowIndex = 0; rowIndex < nodes.Count(); rowIndex++)
            {

                //fixed column with name = META FIELD
                var metaFields = nodes[rowIndex].MetadataContentObj;
                var metadataObj = nodes[rowIndex].MetadataObj;

                sheet.Range[$"A{rowIndex + 3}"].Text = (rowIndex + 1).ToString();

                // The title starts from 245a and then appends 245b, 246a, 245n and 245p in that
                // order. Each one goes through ConcatMetaFieldToString, so its prefix separates it
                // from the text before it.
                var nhanDe = metaFields?.GetMetaField("245a")?.FieldValues ?? string.Empty;
                var tenNgoai = metaFields?.GetMetaField("245b");
                nhanDe = ConcatMetaFieldToString(tenNgoai, nhanDe);
                var tenKhac = metaFields?.GetMetaField("246a");
                nhanDe = ConcatMetaFieldToString(tenKhac, nhanDe);
                var soThuTu = metaFields?.GetMetaField("245n");
                nhanDe = ConcatMetaFieldToString(soThuTu, nhanDe);
                var tenPhan = metaFields?.GetMetaField("245p");
                nhanDe = ConcatMetaFieldToString(tenPhan, nhanDe);
                sheet.Range[$"B{rowIndex + 3}"].Text = nhanDe;

                sheet.Range[$"C{rowIndex + 3}"].Text = nodes[rowIndex].Code;

                var tacGia = metaFields?.GetMetaField("100a")?.FieldValues ?? string.Empty;
                var familyName = metaFields?.GetMetaField("110a");
                tacGia = ConcatMetaFieldToString(familyName, tacGia);
                sheet.Range[$"D{rowIndex + 3}"].Text = tacGia;

                // Column E joins three 260 subfields, but import reads E back into 260b alone, so
                // a round trip does not restore the separate subfields.
                var nxb = metaFields?.GetMetaField("260a")?.FieldValues ?? string.Empty;
                var ngayPhatHanh = metaFields?.GetMetaField("260b");
                nxb = ConcatMetaFieldToString(ngayPhatHanh, nxb);
                var noiPhatHanh = metaFields?.GetMetaField("260c");
                nxb = ConcatMetaFieldToString(noiPhatHanh, nxb);
                sheet.Range[$"E{rowIndex + 3}"].Text = nxb;

                var soTrang = metaFields?.GetMetaField("300a")?.FieldValues ?? string.Empty;
                var soTo = metaFields?.GetMetaField("300b");
                soTrang = ConcatMetaFieldToString(soTo, soTrang);
                var tenKhacSoTrang = metaFields?.GetMetaField("300c");
                soTrang = ConcatMetaFieldToString(tenKhacSoTrang, soTrang);
                sheet.Range[$"F{rowIndex + 3}"].Text = soTrang;

                var soQD = metaFields?.GetMetaField("082a")?.FieldValues ?? string.Empty;
                var soPhu = metaFields?.GetMetaField("082b");
                soQD = ConcatMetaFieldToString(soPhu, soQD);
                sheet.Range[$"G{rowIndex + 3}"].Text = soQD;

                var loaiHinhTaiLieu = sheet.Range[$"H{rowIndex + 3}"];
                // The document type comes from the system metadata (MetadataObj), not from the
                // content fields. It shows the selected option's text.
                var loaiTaiLieu = metadataObj?.GetMetaFieldValueTexts("ArchiveTypeId");
                loaiHinhTaiLieu.Text = loaiTaiLieu;

                // Collects every content field whose name contains "653a" and has a non-empty
                // value, and joins the values with ", ". When the node has no content metadata,
                // the cell is left empty.
                var tuKhoa = metaFields?.Where(x => x.FieldName.Contains("653a") && !string.IsNullOrEmpty(x.FieldValues)).Select(x => x.FieldValues);
                string tuKhoaStr = tuKhoa != null ? String.Join(", ", tuKhoa) : string.Empty;
                sheet.Range[$"J{rowIndex + 3}"].Text = tuKhoaStr;

                var tomTat = sheet.Range[$"I{rowIndex + 3}"];
                tomTat.Text = ExcelHelper.GetFieldValue(metaFields, "520a");

                // "Đã số hóa" is written only when Is_Digitized is exactly "true". Anything else,
                // including a missing field, gives "Chưa số hóa". Import maps this back by
                // comparing the normalized text with "da-so-hoa".
                string name = "Chưa số hóa";
                if (metadataObj?.GetMetaFieldValue("Is_Digitized") == "true")
                    name = "Đã số hóa";
                sheet.Range[$"K{rowIndex + 3}"].Text = name;
            }



        }

        /// <summary>
        /// Does nothing when the field is null or its value is empty. If value already has text, it
        /// appends a space, the field's prefix, a space and the field value. Otherwise it appends
        /// the bare value with no prefix. For example, value "A" with prefix ":" and field value
        /// "B" gives "A : B".
        /// </summary>
        public string ConcatMetaFieldToString(MetaField metaField, string value)
        {
            if (!string.IsNullOrEmpty(metaField?.FieldValues))
            {
                if (!string.IsNullOrEmpty(value))
                {
                    value += $" {metaField.PrefixValue} {metaField.FieldValues}";
                }
                else
                {
                    value += metaField.FieldValues;
                }
            }
            return value;
        }

        /// <summary>
        /// The extension check is case-sensitive, so a file named ".XLSX" is rejected. The upload
        /// is copied to disk before enqueueing because the Hangfire job runs later, and Hangfire
        /// serializes its arguments; only the path and content type reach the job, not the
        /// IFormFile.
        /// </summary>
        public Task<JobResponse> ImportAsync(Guid applicationId, string metaContentType, IFormFile file, RequestUser actor)
        {
            if (Path.GetExtension(file.FileName) != ".xlsx")
            {
                throw new ArgumentException("InvalidFormat");
            }

            var id = Guid.NewGuid();
            var fileName = $"node-virtual-{id}.xlsx";
            var importPath = _filePathProvider.GetFilePath(applicationId, fileName);

            var importModel = new ImportModel()
            {
                ImportPath = importPath,
                MetaContentType = metaContentType
            };
            // The stream is disposed before the job is enqueued so the file is written and closed
            // before the job opens it.
            var localFile = new FileStream(importPath, FileMode.Create);
            file.CopyTo(localFile);
            localFile.Dispose();

            var jobId = BackgroundJob.Enqueue(() => this.ImportJobAsync(applicationId, importModel, actor));
            return Task.FromResult(JobResponse.CreateQueuedResponse("ImportNodes", jobId));
        }
        public async Task ImportJobAsync(Guid applicationId, ImportModel importModel, RequestUser actor)
        {
            // The handler is disposed when the try block ends, and the uploaded file is then
            // always deleted, whether the import succeeds or fails. So if the job fails after the
            // file is gone, a Hangfire retry returns early or fails to open the file.
            if (string.IsNullOrEmpty(importModel.ImportPath)) return;

            try
            {
                using ExcelFileHandler handler = new ExcelFileHandler(importModel.ImportPath, FileMode.Open);
                handler.DefaultConfigureExcel();
                var sheet = handler.GetWorksheet(0);

                // All rows are read into memory before anything is saved. A read failure therefore
                // saves nothing, but a failure in a later batch leaves the earlier batches saved.
                var nodes = (await this.BuildNodeEntities(applicationId, importModel.MetaContentType, sheet)).ToList();

                int offset = 0;
                while (offset < nodes.Count)
                {
                    // The last batch takes whatever is left. For example, 250 nodes give batches
                    // of 100, 100 and 50.
                    var batch = nodes.GetRange(offset, Math.Min(ImportBatchSize, nodes.Count - offset));

                    foreach (var node in batch)
                    {
                        // The sequence value replaces any code read from column C. One sequence
                        // call is made per node.
                        var nextseq = await _sequenceService.GetNextSequenceByCode(applicationId, "catalog-management", true);
                        node.Code = nextseq.Value;
                    }

                    await _nodeService.SaveAsync(applicationId, batch, false, actor);

                    foreach (var node in batch)
                    {
                        // Indexing is queued only after SaveAsync returns, using each saved node's
                        // Id, so each index job refers to a node that has already been saved.
                        BackgroundJob.Enqueue<FilenetRecordSearchIndexJob>(job => job.IndexAsync(applicationId, node.Id));
                    }

                    offset += ImportBatchSize;
                }
            }
            finally
            {
                System.IO.File.Delete(importModel.ImportPath);
            }
        }

        private async Task<IEnumerable<NodeEntity>> BuildNodeEntities(Guid applicationId, string metaContentType, IWorksheet worksheet)
        {
            // Counts non-blank rows less the non-blank ones of the two header rows, and reads that
            // many, starting at sheet row 3. This assumes data rows are contiguous. Blank rows in
            // between shift the range.
            var countTotal = worksheet.Rows.Where(x => !x.IsBlank).Count() - worksheet.Range["A1:K2"].Rows.Count(x => !x.IsBlank);
            var nodes = new List<NodeEntity>();
            // Đọc data từng hàng một, đọc xong 1 node thì lập tức cho vào list nodes

            for (int rowIndex = 0; rowIndex < countTotal; rowIndex++)
            {
                // Title, author, publisher, pages, classification, summary and keywords go into
                // the content metadata. Document type and digitized state go into the system
                // metadata, mirroring where export reads them.
                var metadataContentObjs = new List<MetaField>();
                var metadataObjs = new List<MetaField>();
                // The fallback applies only when Text is null. An empty cell text is kept as the
                // name.
                var nhanDe = worksheet.Range[$"B{rowIndex + 3}"].Text ?? "Chưa nhập tên biên mục"; //trường bắt buộc
                metadataContentObjs.SetMetaFieldValue("245a", nhanDe);
                var tacGia = worksheet.Range[$"D{rowIndex + 3}"].Text;
                metadataContentObjs.SetMetaFieldValue("100a", tacGia);
                var xuatBan = worksheet.Range[$"E{rowIndex + 3}"].Text;
                metadataContentObjs.SetMetaFieldValue("260b", xuatBan);
                var soTrang = worksheet.Range[$"F{rowIndex + 3}"].Text;
                metadataContentObjs.SetMetaFieldValue("300a", soTrang);

                var soQD = worksheet.Range[$"G{rowIndex + 3}"].Text;
                metadataContentObjs.SetMetaFieldValue("082a", soQD);


                var loaiTaiLieuName = worksheet.Range[$"H{rowIndex + 3}"].Text; //trường bắt buộc
                // The document type is looked up by name in the "filenet-archive-type" category.
                // When the cell is empty or no category matches, no ArchiveTypeId field is set.
                if (!string.IsNullOrEmpty(loaiTaiLieuName))
                {
                    var cateLoaiTaiLieu = await _baseCategoryRepository.FindByNameAsync(applicationId, "filenet-archive-type", loaiTaiLieuName);
                    if (cateLoaiTaiLieu != null)
                        GALREVAN.Metadata.Common.ListMetaFieldExtensions.SetMetaFieldValue(metadataObjs, "ArchiveTypeId",
                                cateLoaiTaiLieu.Id.ToString(), cateLoaiTaiLieu.Name, MetafieldTypeEnum.SingleSelectBox,
                                new List<MetaKeyValue> { new MetaKeyValue { Code = cateLoaiTaiLieu.Code, Key = cateLoaiTaiLieu.Name, Value = cateLoaiTaiLieu.Id.ToString() } }, 20);
                }
                var tuKhoa = worksheet.Range[$"J{rowIndex + 3}"].Text;
                metadataContentObjs.SetMetaFieldValue("653a", tuKhoa);

                var tomTat = worksheet.Range[$"I{rowIndex + 3}"].Text;
                metadataContentObjs.SetMetaFieldValue("520a", tomTat);

                var daSoHoa = worksheet.Range[$"K{rowIndex + 3}"].Text;
                var state = string.Empty;
                // The cell is normalized before comparing, so the exported text "Đã số hóa"
                // matches "da-so-hoa". Every other value is stored as "false".
                if (daSoHoa.ToUniqueName() == "da-so-hoa")
                    state = "true";
                else
                    state = "false";
                GALREVAN.Metadata.Common.ListMetaFieldExtensions.SetMetaFieldValue(metadataObjs, "Is_Digitized", state, string.Empty, MetafieldTypeEnum.Checkbox, 15);

                nodes.Add(new NodeEntity()
                {
                    ApplicationId = applicationId,
                    Code = worksheet.Range[$"C{rowIndex + 3}"].Text ?? "Chưa xác định",
                    Name = nhanDe,
                    Type = "filenet-record", //Mặc định là kiểu dữ liệu biên mục 
                    Description = worksheet.Range[$"I{rowIndex + 3}"].Text,
                    MetaContentType = metaContentType,
                    IsPublish = true,
                    IsSearchable = true,
                    MetadataObj = metadataObjs,
                    MetadataContentObj = metadataContentObjs,
                });
            }
            return nodes;
        }

        /// <summary>
        /// Copies the template into the storage root only when no copy exists there yet. A later
        /// change to the template in the ExcelFlow folder is therefore not served until the stored
        /// copy is removed.
        /// </summary>
        public Task<JobResponse> ExportTemplateAsync(Guid applicationId)
        {
            var fileName = $"NodeExportTemplate.xlsx";
            var sourcePath = Path.Combine(ExcelFlowConstants.FolderPath, fileName);
            var targetPath = Path.Combine(_filePathProvider.GetStoragePath(), fileName);

            if (!File.Exists(targetPath))
            {
                File.Copy(sourcePath, targetPath, true);
            }

            var downloadUrl = _filePathProvider.GetStorageUrl() + "/" + fileName;

            return Task.FromResult(JobResponse.CreateFinishResponse("", "0", downloadUrl));
        }
    }
    /// <summary>
    /// Job argument for ImportJobAsync. It is serialized by Hangfire, so it carries only the saved
    /// file path and the content type.
    /// </summary>
    public class ImportModel
    {
        public string MetaContentType { get; set; }
        public string ImportPath { get; set; }
    }
}
