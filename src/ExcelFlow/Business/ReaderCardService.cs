/*
 * Moves library partner records (ResPartnerEntity) between files and the partner service. Imports
 * read worksheet 0 of an uploaded workbook from row 4 and check each row against the partner,
 * category, user and sequence services. They then save the built entities, either queued through
 * Hangfire or awaited. Exports load every page of a query through GetPartnerEntities, fill a
 * uniquely named copy of a template from Constants.ExcelFlowConstants.FolderPath, return it as a
 * MemoryStream and delete the copy in finally. Reader-card PDFs take colours and texts from system
 * parameters via CheckSysParam and draw a rotated card, optionally with a photo and a Code 39
 * barcode. A zip of photos is extracted into per-application storage and linked to partners by
 * entry name.
 */
using Hangfire;
using Ionic.Zip;
using GALREVAN.BaseCategory.Business;
using GALREVAN.BaseCategories.Models;
using GALREVAN.BaseContact.Business.ResPartners;
using GALREVAN.BaseService.Business.Sequence;
using GALREVAN.BaseService.Business.Sequence.Models;
using GALREVAN.BaseService.Entities;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.SystemParameters.Business;
using GALREVAN.ResContacts.Models;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.FileManagementService.Business;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SLibrary.ExcelFlow.Business.Model;
using GALREVAN.SLibrary.Models;
using Serilog;
using Syncfusion.Drawing;
using Syncfusion.DocIO.DLS;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Barcode;
using Syncfusion.Pdf.Graphics;
using Syncfusion.XlsIO;
using Newtonsoft.Json.Linq;
using GALREVAN.SWarehouse.Entities.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using GALREVAN.FileManagementService;
using GALREVAN.Identity.Business;
using GALREVAN.Identity.DB.Entities;
using GALREVAN.Framework.Entities;

namespace GALREVAN.SLibrary.ExcelFlow.Business
{
    /// <summary>
    /// Holds only the injected services; every file handler, PDF document and temporary copy it
    /// uses is created inside a single method call.
    /// </summary>
    public class ReaderCardService : IReaderCardService
    {
        /// <summary>
        /// Finds partners by code, with or without a partner type, returns paged query results and
        /// saves either one partner or a list.
        /// </summary>
        private readonly IResPartnerService _resPartnerService;
        /// <summary>
        /// Looks up categories by alias or by full-text search inside named groups: card types,
        /// user groups and department groups.
        /// </summary>
        private readonly IBaseCategoryService _baseCategoryService;
        /// <summary>
        /// Resolves usernames from column C for the partner import and for the validation pass.
        /// </summary>
        private readonly IUserService _userService;
        /// <summary>
        /// StoragePath is the disk root for stored photos and StorageUrl the public prefix.
        /// ExtractImagesAndUpdateRespartner joins each of them with the application id and
        /// "reader-card" to write and to link a photo. The card PDFs turn the link back into a disk
        /// path by stripping StorageUrl plus "/".
        /// </summary>
        private readonly FileSettings _fileSettings;
        /// <summary>
        /// Source of the card colour and text parameters, read by CheckSysParam and, for templated
        /// cards, by direct key lookups.
        /// </summary>
        private readonly ISysParamService _sysParamService;
        /// <summary>
        /// Issues the "user-card" values used as codes for readers imported by
        /// ImportReaderCardFromExcelAsync.
        /// </summary>
        private readonly ISequenceService _sequenceService;
        public ReaderCardService(IResPartnerService resPartnerService,
            IBaseCategoryService baseCategoryService,
            IUserService userService,
            FileSettings fileSettings,
            ISysParamService sysParamService,
            ISequenceService sequenceService
            )
        {
            _resPartnerService = resPartnerService;
            _baseCategoryService = baseCategoryService;
            _userService = userService;
            _fileSettings = fileSettings;
            _sysParamService = sysParamService;
            _sequenceService = sequenceService;
        }

        /// <summary>
        /// Imports readers linked to existing user accounts. Expected columns from row 4 are B card
        /// code (must not exist yet), C username, D card-type alias, E expiry date and F status
        /// text. Any invalid row returns -1 before anything is queued, so a sheet is taken whole or
        /// not at all. The loop runs totalRow - 2 times and so expects exactly two non-blank rows
        /// above row 4: a title in row 1, headers in row 3 and 5 readers below give totalRow 7 and
        /// read rows 4 to 8.
        /// </summary>
        public async Task<int> ImportRespartnerFromExcelAsync(Guid applicationId, Microsoft.AspNetCore.Http.IFormFile formFile, RequestUser actor)
        {
            // The upload is kept at this path while it is read; finally deletes it whether the
            // import returns a count, aborts with -1 or throws.
            string fullPath = Hepler.ExcelHelper.GetPathByFile(formFile);
            ExcelFileHandler? handler = null;
            try
            {
                handler = new ExcelFileHandler(fullPath, formFile);
                handler.DefaultConfigureExcel();
                IWorksheet worksheet = handler.GetWorksheet(0);
                // Counts the non-blank rows of the used range, header rows included, which is why
                // the loop bound subtracts them.
                int totalRow = worksheet.Range.Rows.Count(x => !x.IsBlank);
                List<ResPartnerEntity> resPartners = new List<ResPartnerEntity>();
                for (int row = 0; row < totalRow - 2; row++)
                {
                    // row + 4 turns the zero-based loop counter into the sheet row, the first data
                    // row being row 4.
                    if (string.IsNullOrEmpty(worksheet.Range[row + 4, 2].Text)) return -1;

                    // Only codes already stored are caught; two rows carrying the same new code
                    // both pass, because nothing is saved until after the loop.
                    ResPartnerEntity? resPartner = await _resPartnerService.FindByCodeAsync(applicationId, worksheet.Range[row + 4, 2].Text);
                    if (resPartner != null) return -1;

                    // GetValueStatus maps the displayed status text to the stored value; an empty
                    // result means the text is not a known status and ends the import.
                    string status = Hepler.ExcelHelper.GetValueStatus(worksheet.Range[row + 4, 6].Text);
                    if (string.IsNullOrEmpty(status)) return -1;

                    // Parsed here only to reject the row; BuildResPartner parses the same cell
                    // again for the entity's Date.
                    DateTime? dateValue = Hepler.ExcelHelper.ConvertStringToDate(worksheet.Range[row + 4, 5].Text);
                    if (dateValue == null) return -1;

                    // Column D is matched against aliases in the "reader-card-type" category
                    // group, and the category found becomes the card-type metadata.
                    BaseCategoryEntity? baseCategory = await _baseCategoryService.FindByAliasAsync(applicationId, "reader-card-type", worksheet.Range[row + 4, 4].Text);
                    if (baseCategory == null) return -1;

                    // Column C must be an existing username; the partner takes the user's name and
                    // id, not any name written in the sheet.
                    IdmUser? user = await _userService.FindByUsernameAsync(applicationId, worksheet.Range[row + 4, 3].Text);
                    if (user == null) return -1;

                    ResPartnerEntity resPartnerBuild = BuildResPartner(worksheet.Range, row + 4, user, baseCategory, status);
                    resPartners.Add(resPartnerBuild);
                }
                // Hangfire serializes the arguments, including the whole partner list and the
                // actor, into the job and runs SaveAsync later on a worker, so a failed save is
                // not seen by this caller.
                BackgroundJob.Enqueue(() => _resPartnerService.SaveAsync(applicationId, resPartners, actor));
                // The count is the number of rows queued for saving, which equals the data rows
                // read when no row was rejected.
                return await Task.FromResult(resPartners.Count);
            }
            catch (Exception ex)
            {
                // Every failure, service exceptions included, reaches the caller as
                // ArgumentException with the message copied and the original kept as inner
                // exception.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                handler?.Dispose();
                File.Delete(fullPath);
            }
        }

        public async Task<int> ImportReaderCardFromExcelAsync(Guid applicationId, ReaderCardFileRequestModel model, RequestUser actor)
        {
            // model.File is the upload; its temporary path is deleted in finally on every outcome.
            string fullPath = Hepler.ExcelHelper.GetPathByFile(model.File);
            ExcelFileHandler? handler = null;
            try
            {
                handler = new ExcelFileHandler(fullPath, model.File);
                handler.DefaultConfigureExcel();
                IWorksheet worksheet = handler.GetWorksheet(0);
                int totalRow = worksheet.Range.Rows.Count(x => !x.IsBlank);
                List<ResPartnerEntity> resPartners = new List<ResPartnerEntity>();
                for (int row = 0; row < totalRow - 3; row++)
                {
                    if (string.IsNullOrEmpty(worksheet.Range[row + 4, 2].Text)) return -1;

                    ResPartnerEntity? resPartner = await _resPartnerService.FindByCodeAsync(applicationId, worksheet.Range[row + 4, 2].Text);
                    if (resPartner != null) return -1;

                    string status = Hepler.ExcelHelper.GetValueStatus(worksheet.Range[row + 4, 9].Text);
                    if (string.IsNullOrEmpty(status)) return -1;

                    DateTime? dateValue = Hepler.ExcelHelper.ConvertStringToDate(worksheet.Range[row + 4, 7].Text);
                    if (dateValue == null) return -1;

                    DateTime birthday;
                    try
                    {
                        // Only the exact pattern dd-MM-yyyy in the invariant culture is accepted.
                        // "05-03-2001" gives 5 March 2001, while "5/3/2001" or "2001-03-05" throws
                        // and the import returns -1.
                        birthday = DateTime.ParseExact(worksheet.Range[row + 4, 4].Text, "dd-MM-yyyy", CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        return -1;
                    }

                    // Column E is a full-text search inside the "user-group" category group, and
                    // the first hit becomes the group type. Only a null response aborts, so an
                    // empty result passes with a null group type.
                    var groupTypes = await _baseCategoryService.GetAllAsync(applicationId, "user-group", new BaseCategoryQueryModel()
                    {
                        FullTextSearch = worksheet.Range[row + 4, 5].Text
                    });

                    if (groupTypes == null)
                    {
                        return -1;
                    }

                    // One sequence value is requested per row, and its Value becomes the partner's
                    // Code.
                    var code = await _sequenceService.GetNextSequenceByCode(applicationId, "user-card", true);

                    // model.Type is the same for every row, so every reader in the sheet gets the
                    // same department group, or null when no alias matches.
                    var departmentGroup = await _baseCategoryService.FindByAliasAsync(applicationId, "department-group", model.Type);

                    ResPartnerEntity resPartnerBuild = BuildResPartner(applicationId, worksheet.Range, row + 4, status, departmentGroup, birthday, groupTypes.Content.FirstOrDefault(), code.Value);
                    resPartners.Add(resPartnerBuild);
                }
                // Awaited, unlike the Hangfire job in ImportRespartnerFromExcelAsync, so save
                // errors surface here wrapped as ArgumentException.
                await _resPartnerService.SaveAsync(applicationId, resPartners, actor);
                return await Task.FromResult(resPartners.Count);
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
		/// Exports the partners matching queryModel into TemplateCardReaderExport.xlsx. The
		/// template is copied to a file named with a fresh Guid, so parallel exports never open the
		/// same file, and the copy is deleted in finally. Loading runs before the try, so a failed
		/// query is not rewrapped here and leaves no copy behind.
		/// </summary>
		public async Task<MemoryStream> GetFileExcel(Guid applicationId, ResPartnerQueryModel queryModel)
        {
            string templateFile = System.IO.Path.Combine(Constants.ExcelFlowConstants.FolderPath, @"TemplateCardReaderExport.xlsx");
            string virtualFile = System.IO.Path.Combine(Constants.ExcelFlowConstants.FolderPath, $@"Virtual_{Guid.NewGuid()}_TemplateCardReaderExport.xlsx");
            List<ResPartnerEntity> resPartners = await GetPartnerEntities(applicationId, queryModel);
            ExcelFileHandler? handler = null;
            try
            {
                System.IO.File.Copy(templateFile, virtualFile, true);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();
                BuildWorkSheet(handler, resPartners);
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
        /// Builds a PDF with one page per partner whose stored photo file can be opened. Each page
        /// shows the code in 20-point Helvetica at (20, 20) and the photo stretched to 500 by 500
        /// points at (50, 100). Partners without ImageUrl, or whose file cannot be opened, get no
        /// page.
        /// </summary>
        public async Task<MemoryStream> GetFilePdf(Guid applicationId, ResPartnerQueryModel queryModel)
        {
            List<ResPartnerEntity> resPartners = await GetPartnerEntities(applicationId, queryModel);
            PdfDocument doc = null;
            HttpClient client = null;
            try
            {
                doc = new PdfDocument();
                // Zero margins make the drawing coordinates count from the page edge.
                doc.PageSettings.Margins.All = 0;
                client = new HttpClient();

                for (int i = 0; i < resPartners.Count; i++)
                {
                    if (!string.IsNullOrEmpty(resPartners[i].ImageUrl))
                    {
                        // Only the last segment of ImageUrl is used, looked up in the
                        // application's "reader-card" folder: a URL ending
                        // "/reader-card/000123.jpg" reads
                        // StoragePath/<applicationId>/reader-card/000123.jpg.
                        var userCardPath = Path.Combine(_fileSettings.StoragePath, applicationId.ToString(), "reader-card", Path.GetFileName(resPartners[i].ImageUrl));
                        FileStream imageStream;
                        try
                        {
                            imageStream = new FileStream(userCardPath, FileMode.Open);
                        }
                        catch
                        {
                            // A missing or locked file skips only this partner and does not fail
                            // the export.
                            imageStream = null;
                        }
                        if (imageStream != null)
                        {
                            PdfPage page = doc.Pages.Add();
                            var font = new PdfStandardFont(PdfFontFamily.Helvetica, 20);
                            page.Graphics.DrawString(resPartners[i].Code, font, PdfBrushes.Black, new PointF(20, 20));
                            PdfBitmap image = new PdfBitmap(imageStream);
                            float quadrantX = 50;
                            float quadrantY = 100;
                            page.Graphics.DrawImage(image, quadrantX, quadrantY, 500, 500);
                        }
                    }
                }

                var stream = new MemoryStream();

                doc.Save(stream);

                return await Task.FromResult(stream);
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                // Close(true) runs after the document has already been saved into the returned
                // stream.
                doc?.Close(true);
                client?.Dispose();
            }
        }

        /// <summary>
        /// Checks an upload without importing it. Row 3 must carry the six headers, and every data
        /// row is passed to Validate, which writes its findings as cell comments. The annotated
        /// workbook is returned. It uses the same columns and the same totalRow - 2 bound as
        /// ImportRespartnerFromExcelAsync.
        /// </summary>
        public async Task<MemoryStream> GetValidatedFile(Guid applicationId, Microsoft.AspNetCore.Http.IFormFile formFile)
        {
            List<string> headers = new List<string>()
            {
                "STT", "Số thẻ", "Tên bạn đọc", "Loại thẻ", "Ngày hết hạn", "Trạng thái"
            };
            string fullPath = Hepler.ExcelHelper.GetPathByFile(formFile);
            ExcelFileHandler? handler = null;
            try
            {
                handler = new ExcelFileHandler(fullPath, formFile);
                handler.DefaultConfigureExcel();
                IWorksheet worksheet = handler.GetWorksheet(0);

                // The header row is checked before any data row is read; an exception from the
                // check is rewrapped below like any other.
                Hepler.ExcelHelper.ValidateHeader(worksheet.Range, 3, headers);

                int totalRow = worksheet.Range.Rows.Count(x => !x.IsBlank);
                int row = 0;
                while (row < totalRow - 2)
                {
                    // Rows are validated one after another, each awaiting its service lookups
                    // before the next starts.
                    await Validate(applicationId, worksheet, row);
                    row++;
                }
                return await Task.FromResult(handler.SaveMemoryStream());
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
        /// Unlike the imports, which stop at the first problem, every check runs for every row, so
        /// one row can collect comments on several cells. The columns are B code, C username, D
        /// card type, E date and F status. An empty code still goes on to the code lookup with an
        /// empty string.
        /// </summary>
        private async Task Validate(Guid applicationId, IWorksheet worksheet, int row)
        {

            if (string.IsNullOrEmpty(worksheet.Range[row + 4, 2].Text))
            {
                // The comment returned for the cell gets the message as its text, and the workbook
                // returned by GetValidatedFile carries it.
                ExcelHepler.AddCommentIfNotNull(worksheet.Range[row + 4, 2]).Text = "Số thẻ không được bỏ trống !!";
            }

            ResPartnerEntity resPartner = await _resPartnerService.FindByCodeAsync(applicationId, worksheet.Range[row + 4, 2].Text);
            if (resPartner != null)
            {
                ExcelHepler.AddCommentIfNotNull(worksheet.Range[row + 4, 2]).Text = "Số thẻ đã tồn tại !!";
            }

            BaseCategoryEntity? baseCategory = await _baseCategoryService.FindByAliasAsync(applicationId, "reader-card-type", worksheet.Range[row + 4, 4].Text);
            if (baseCategory == null)
            {
                ExcelHepler.AddCommentIfNotNull(worksheet.Range[row + 4, 4]).Text = "Không tìm thấy loại thẻ này !!";
            }

            DateTime? dateValue = Hepler.ExcelHelper.ConvertStringToDate(worksheet.Range[row + 4, 5].Text);
            if (dateValue == null)
            {
                ExcelHepler.AddCommentIfNotNull(worksheet.Range[row + 4, 5]).Text = "Hãy đưa về định dạng văn bản kiểu dd/MM/yyyy !!";
            }

            string status = Hepler.ExcelHelper.GetValueStatus(worksheet.Range[row + 4, 6].Text);
            if (string.IsNullOrEmpty(status))
            {
                ExcelHepler.AddCommentIfNotNull(worksheet.Range[row + 4, 6]).Text = "Không tìm thấy trạng thái này !!";
            }

            IdmUser? user = await _userService.FindByUsernameAsync(applicationId, worksheet.Range[row + 4, 3].Text);
            if (user == null)
            {
                ExcelHepler.AddCommentIfNotNull(worksheet.Range[row + 4, 3]).Text = "Không tìm thấy tên bạn đọc !!";
            }
        }

        /// <summary>
        /// Returns the blank import template as a stream. It is opened in place rather than copied,
        /// and only read and saved to memory, so there is nothing to delete afterwards.
        /// </summary>
        public async Task<MemoryStream> GetFileTemplate()
        {
            ExcelFileHandler? handler = null;
            try
            {
                string templateFile = System.IO.Path.Combine(Constants.ExcelFlowConstants.FolderPath, @"TemplateUserCardReaderImport.xlsx");
                handler = new ExcelFileHandler(templateFile, FileMode.Open);
                handler.DefaultConfigureExcel();
                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                handler?.Dispose();
            }
        }

        /// <summary>
        /// For each image entry whose name without extension equals a reader-card code, extracts
        /// the entry into StoragePath/&lt;applicationId&gt;/reader-card, points the partner's
        /// ImageUrl at it and saves that partner at once. An entry "000123.jpg" updates the reader
        /// with code "000123"; entries without a matching reader are skipped. Partners saved before
        /// a failure stay saved. The zip is deleted in finally, after the using blocks have closed
        /// it.
        /// </summary>
        public async Task ExtractImagesAndUpdateRespartner(Guid applicationId, string zipFilePath, RequestUser actor)
        {
            try
            {
                using (FileStream stream = new FileStream(zipFilePath, FileMode.Open))
                {
                    using (ZipFile archive = ZipFile.Read(stream))
                    {
                        foreach (var image in archive)
                        {
                            if (Hepler.ExcelHelper.IsImageFile(image.FileName))
                            {
                                string code = Path.GetFileNameWithoutExtension(image.FileName);
                                // The lookup uses the file name alone, so "photos/000123.jpg" also
                                // matches code "000123", while extraction and the URL keep the
                                // "photos/" folder.
                                ResPartnerEntity? resPartner = await _resPartnerService.FindByCodeAsync(applicationId, "reader-card", code);
                                if (resPartner != null)
                                {
                                    var path = Path.Combine(_fileSettings.StoragePath, applicationId.ToString(), "reader-card");
                                    // Entries whose name resolves outside the target folder, such
                                    // as "../x.jpg", are skipped and the partner stays unchanged.
                                    if (!IsInsideFolder(path, image.FileName))
                                    {
                                        continue;
                                    }
                                    // An existing photo with the same name is replaced without
                                    // prompting.
                                    image.Extract(path, ExtractExistingFileAction.OverwriteSilently);
                                    // Stored as StorageUrl/<applicationId>/reader-card/<entry
                                    // name>; GetReaderCards and GetManyReaderCards strip
                                    // StorageUrl + "/" from it to get back the disk path under
                                    // StoragePath.
                                    var photo = $"{_fileSettings.StorageUrl}/{applicationId}/{"reader-card"}/{image.FileName}";
                                    resPartner.ImageUrl = photo;
                                    await _resPartnerService.SaveAsync(applicationId, resPartner, actor);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                File.Delete(zipFilePath);
            }
        }

        /// <summary>
        /// Resolves entryName against the folder and accepts it only if the result still starts
        /// with the folder's full path. With folder /data/app/reader-card, "a.jpg" gives
        /// /data/app/reader-card/a.jpg and passes, while "../../etc/a.jpg" gives /data/etc/a.jpg
        /// and fails. A rooted entry name replaces the base in Path.Combine and fails unless it
        /// lies inside the folder.
        /// </summary>
        private static bool IsInsideFolder(string folder, string entryName)
        {
            // The single trailing separator keeps a sibling such as /data/app/reader-card2 from
            // passing a prefix test against /data/app/reader-card.
            string basePath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder)) + Path.DirectorySeparatorChar;
            string targetPath = Path.GetFullPath(Path.Combine(basePath, entryName));
            // Ordinal comparison, so paths differing only in letter case count as different.
            return targetPath.StartsWith(basePath, StringComparison.Ordinal);
        }

        /// <summary>
        /// Builds a reader for ImportReaderCardFromExcelAsync. Metadata holds status, today's local
        /// date as CreatedOnDate, department group, Birthday and group type, with both dates
        /// written as yyyy-MM-dd. Code is the caller's sequence value, and Date is parsed from
        /// column G.
        /// </summary>
        private ResPartnerEntity BuildResPartner(Guid applicationId, IRange range, int row, string status, BaseCategoryEntity? departmentGroup, DateTime birthday, BaseCategoryEntity? groupType, string code)
        {
            List<MetaField> metaFields = new List<MetaField>()
            {
                Hepler.ExcelHelper.BuildMetadataStatus(status),
                Hepler.ExcelHelper.BuildMetadataCreatedOnDate(DateTime.Now.ToString("yyyy-MM-dd")),
                Hepler.ExcelHelper.BuildMetadataDepartmentGroup(departmentGroup),
                new MetaField()
                {
                    FieldName = "Birthday",
                    FieldValues = birthday.ToString("yyyy-MM-dd"),
                },
                Hepler.ExcelHelper.BuildMetadataGroupType(groupType)
            };

            //handle name and phone
            string name = string.Empty;
            string phone = string.Empty;
            // Column C holds the name and phone on separate lines. Empty lines are dropped, so
            // "Reader\n\n0901" gives name "Reader" and phone "0901". A blank cell leaves both
            // empty, and any lines after the second are ignored.
            string[] parts = range[row, 3].Text
                .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length == 1)
            {
                name = parts[0].Trim();
            }

            if (parts.Length >= 2)
            {
                name = parts[0].Trim();
                phone = parts[1].Trim();
            }

            // ApplicationId is set on the entity here, which the other overload does not do.
            ResPartnerEntity resPartner = new ResPartnerEntity()
            {
                Name = name,
                Code = code,
                DisplayName = name,
                Date = Hepler.ExcelHelper.ConvertStringToDate(range[row, 7].Text),
                Type = "reader-card",
                MetadataContentObjs = metaFields,
                PhoneNumber = phone,
                ApplicationId = applicationId
            };
            return resPartner;
        }

        /// <summary>
        /// Builds a reader for ImportRespartnerFromExcelAsync from an existing user. Name and
        /// display name come from the user, the code from column B and Date from column E. Metadata
        /// holds status, a group type derived from the user and the card type; no Birthday or
        /// CreatedOnDate metadata is written.
        /// </summary>
        private ResPartnerEntity BuildResPartner(IRange range, int row, IdmUser user, BaseCategoryEntity baseCategory, string status)
        {
            List<MetaField> metaFields = new List<MetaField>()
            {
                Hepler.ExcelHelper.BuildMetadataStatus(status),
                Hepler.ExcelHelper.BuildMetadataGroupType(user),
                Hepler.ExcelHelper.BuildMetadataReaderCardType(baseCategory)
            };

            return new ResPartnerEntity()
            {
                Code = range[row, 2].Text,
                Name = user.Name,
                DisplayName = user.Name,
                Date = Hepler.ExcelHelper.ConvertStringToDate(range[row, 5].Text),
                Type = "reader-card",
                MetadataContentObjs = metaFields,
                UserId = user.Id
            };
        }

        /// <summary>
        /// Writes one row per partner from row 4: A a running number from 1, B code, C name, D the
        /// GroupType and E the ReaderCardTypeId metadata texts, F Date as dd/MM/yyyy and G the
        /// status text for CardStatus. The ! operators require every partner to carry metadata.
        /// </summary>
        private void BuildWorkSheet(ExcelFileHandler handler, List<ResPartnerEntity> resPartners)
        {
            IWorksheet worksheet = handler.GetWorksheet(0);
            IStyle center = handler.CreateStyleTableRowCenter();
            for (int i = 0; i < resPartners.Count; i++)
            {
                worksheet.Range[$"A{i + 4}"].Text = $"{i + 1}";
                worksheet.Range[$"B{i + 4}"].Text = resPartners[i].Code;
                worksheet.Range[$"C{i + 4}"].Text = resPartners[i].Name;
                worksheet.Range[$"D{i + 4}"].Text = resPartners[i].MetadataContentObjs!.GetMetaFieldValueTexts("GroupType");
                worksheet.Range[$"E{i + 4}"].Text = resPartners[i].MetadataContentObjs!.GetMetaFieldValueTexts("ReaderCardTypeId");
                worksheet.Range[$"F{i + 4}"].Text = resPartners[i].Date.FormatDate("dd/MM/yyyy");
                worksheet.Range[$"G{i + 4}"].Text = Hepler.ExcelHelper.GetStatus(resPartners[i].MetadataContentObjs!.GetMetaFieldValue("CardStatus"));
            }
            // One centred style covers the whole data block; 10 partners give A4:G13.
            worksheet.Range[$"A4:G{resPartners.Count + 3}"].CellStyle = center;
        }

        /// <summary>
        /// Loads every page, from page 1 to TotalPages. queryModel.CurrentPage is left on the last
        /// page fetched.
        /// </summary>
        public async Task<List<ResPartnerEntity>> GetPartnerEntities(Guid applicationId, ResPartnerQueryModel queryModel)
        {
            // With TotalPages 3 the service is called for pages 1, 2 and 3 and the results are
            // concatenated in page order. Page size and filters are those already in queryModel,
            // and the same object is changed and reused for every call.
            List<ResPartnerEntity> resPartners = new List<ResPartnerEntity>();
            queryModel.CurrentPage = 1;
            Pagination<ResPartnerEntity> response = await this._resPartnerService.GetAllAsync(applicationId, queryModel);
            if (response != null || response.Content.Any())
            {
                resPartners.AddRange(response.Content);
            }
            // TotalPages from the first response fixes how many more calls follow, and the pages
            // are fetched one at a time.
            for (int i = 2; i <= response.TotalPages; i++)
            {
                try
                {
                    queryModel.CurrentPage = i;
                    response = await this._resPartnerService.GetAllAsync(applicationId, queryModel);
                    if (response != null || response.Content.Any())
                    {
                        resPartners.AddRange(response.Content);
                    }
                }
                catch (Exception ex)
                {
                    // Only failures on later pages are rewrapped here; the first page is loaded
                    // outside the try, so its exceptions pass unchanged.
                    throw new ArgumentException(ex.Message, ex);
                }
            }
            return resPartners;
        }

        /// <summary>
        /// Looks up the code under type "reader-card". Option and template control image, barcode and
        /// colours as in the batch sheet.
        /// </summary>
        public virtual async Task<MemoryStream> GetReaderCards(Guid applicationId, string code, string option, string template)
        {
            // Only partners of type "reader-card" are found; any other code throws before a single
            // parameter is read.
            ResPartnerEntity resPartner = await _resPartnerService.FindByCodeAsync(applicationId, "reader-card", code);
            if (resPartner == null) 
            {
                throw new Exception("ResPartnerNotFound");
            }
            // All eight parameters must exist under their base keys even when a template is given;
            // CheckSysParam throws for the first missing one.
            SysParam headerName = await CheckSysParam(applicationId, "galrevan-nameLibrary", template);
            SysParam headerColor = await CheckSysParam(applicationId, "galrevan-colorHeaderCard", template);
            SysParam headerTextColor = await CheckSysParam(applicationId, "galrevan-headerTextColorCard", template);
            SysParam titleName = await CheckSysParam(applicationId, "galrevan-nameCard", template);
            SysParam titleTextColor = await CheckSysParam(applicationId, "galrevan-titleTextColorCard", template);
            SysParam bodyColor = await CheckSysParam(applicationId, "galrevan-colorBodyCard", template);
            SysParam bodyTextColor = await CheckSysParam(applicationId, "galrevan-bodyTextColorCard", template);
            SysParam backgroundColorBarcodeCard = await CheckSysParam(applicationId, "galrevan-bodyTextBackgoundColorBarcodeCard", template);
            // With a template, header colour and title text colour are read again from keys with
            // the template appended, e.g. "galrevan-colorHeaderCard" + "2". The other six stay on
            // their base keys, and a missing templated key throws.
            if (!string.IsNullOrEmpty(template))
            {
                headerColor = await _sysParamService.FindByKeyAsync(applicationId, "galrevan-colorHeaderCard" + template);
                if (headerColor == null) 
                { 
                    throw new Exception("Header color not found for template "); 
                }
                titleTextColor = await _sysParamService.FindByKeyAsync(applicationId, "galrevan-titleTextColorCard" + template);
                if (titleTextColor == null) 
                { 
                    throw new Exception("Title text color not found for template "); 
                }
            }
            // In the rotated frame h is the page x of the next text line, and it is lowered after
            // each line, so lines step leftwards: title at 124, then 99, 79, 59, 39 and 26.
            int h = 244;

            // textX and textY stay 0 for a single card; they match the per-card offsets that
            // GetManyReaderCards moves.
            int textX = 0;
            int textY = 0;

            // The header colour fills the 26-point side strip and the body colour the rest.
            byte headerColorR = Convert.ToByte(headerColor.Value.Substring(1, 2), 16);
            // Colour parameters must be "#RRGGBB": characters 1-2, 3-4 and 5-6 are read as hex
            // bytes, so "#1E90FF" gives 30, 144, 255. A shorter value throws from Substring, and a
            // non-hex digit throws FormatException.
            byte headerColorG = Convert.ToByte(headerColor.Value.Substring(3, 2), 16);
            byte headerColorB = Convert.ToByte(headerColor.Value.Substring(5, 2), 16);

            byte bodyColorR = Convert.ToByte(bodyColor.Value.Substring(1, 2), 16);
            byte bodyColorG = Convert.ToByte(bodyColor.Value.Substring(3, 2), 16);
            byte bodyColorB = Convert.ToByte(bodyColor.Value.Substring(5, 2), 16);

            PdfDocument document = new PdfDocument();
            // The page is the card itself: 153 by 244 points with no margins.
            document.PageSettings.Size = new SizeF(153f, 244f);
            document.PageSettings.Margins.All = 0f;
            PdfPage page = document.Pages.Add();
            PdfGraphics graphics = page.Graphics;
            var stringFormat = new PdfStringFormat();

            PdfBrush headerBrush = new PdfSolidBrush(new PdfColor(headerColorR, headerColorG, headerColorB));
            PdfBrush backgroundBrush = new PdfSolidBrush(new PdfColor(bodyColorR, bodyColorG, bodyColorB));

            var fontPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Font", "Unicode", "times-new-roman-bold.ttf");
            var fontPathItalic = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Font", "Unicode", "times-new-roman-italic.ttf");
            // The bold font file backs the header, title and body fonts, the italic one the
            // issue-date lines; both must exist under Font/Unicode in the base directory or
            // File.OpenRead throws.
            Stream fontStream = File.OpenRead(fontPath);
            Stream fontStreamItalic = File.OpenRead(fontPathItalic);
            PdfFont headerFont = new PdfTrueTypeFont(fontStream, 12, PdfFontStyle.Bold);

            // The strips are drawn before the rotation, in page coordinates: body from x 0 to 127
            // and header from 127 to 153, over the full 244 height.
            graphics.DrawRectangle(backgroundBrush, new RectangleF(textX, textY, 127f, 244f));
            graphics.DrawRectangle(headerBrush, new RectangleF(textX + 127, textY, 26f, 244f));

            // After the 90° turn a point (a, b) lands at page x = -b and y = a. Every text
            // position below therefore gives the distance down the card first and minus the
            // distance from the left edge second.
            graphics.RotateTransform(90f);

            SizeF measureText = headerFont.MeasureString(headerName.Value, stringFormat);

            // Centres the header text in the 26-point strip and along the 244-point height with
            // integer arithmetic. Text 101 wide and 14 high gives newTextX 127 + 6 = 133 and
            // newTextY (244 - 101) / 2 = 71; the drawing adds 17 more to the strip position.
            float newTextX = textX + 127 + (26 - Convert.ToInt32(measureText.Height)) / 2;
            float newTextY = textY + (244 - Convert.ToInt32(measureText.Width)) / 2;

            // A null header text colour becomes "", which CreateBrushFromHex rejects with
            // ArgumentException.
            graphics.DrawString(headerName.Value, headerFont, CreateBrushFromHex(headerTextColor?.Value ?? ""), new PointF(newTextY, -(newTextX + 17)));

            // Removing the StorageUrl prefix turns ImageUrl back into a path relative to
            // StoragePath, the reverse of what ExtractImagesAndUpdateRespartner stores.
            var userCardPath = resPartner.ImageUrl != null ? resPartner.ImageUrl.Replace(_fileSettings.StorageUrl + "/", "") : string.Empty;
            var fileName = Path.Combine(_fileSettings.StoragePath, userCardPath);
            FileStream imageStream;
            // "not-image" or an empty ImageUrl uses defaultavatar.jpg from the template folder,
            // which must exist; only an unreadable stored photo leads to a null image.
            if (option != "not-image" && !string.IsNullOrEmpty(resPartner.ImageUrl))
            {
                try
                {
                    imageStream = new FileStream(fileName, FileMode.Open);
                }
                catch
                {
                    imageStream = null;
                }
            }
            else
            {
                fileName = Path.Combine(Constants.ExcelFlowConstants.FolderPath, "defaultavatar.jpg");
                imageStream = new FileStream(fileName, FileMode.Open);
            }
            PdfBitmap image = imageStream == null ? null : new PdfBitmap(imageStream);

            float imageWidth = 50;
            float imageHeight = 68;

            // The 50 by 68 photo box covers page y 5 to 55 and page x 47 to 115.
            RectangleF bounds = new RectangleF(textY + 5, -(textX + 115), imageWidth, imageHeight);

            // A stored photo that cannot be opened leaves the photo box empty.
            if (image != null) graphics.DrawImage(image, bounds);

            h -= 120;

            PdfFont titleFont = new PdfTrueTypeFont(fontStream, 15, PdfFontStyle.Bold);

            var titleMeasureText = headerFont.MeasureString(titleName.Value, stringFormat);

            // Centres the title in the 127-point body beside the photo: a measured height of 14
            // gives 68 + 12 + (127 - 68 - 14) / 2 = 102.5.
            float titleNewTextY = imageHeight + 12 + (127 - imageHeight - Convert.ToInt32(titleMeasureText.Height)) / 2f;

            graphics.DrawString(titleName.Value, titleFont, CreateBrushFromHex(titleTextColor.Value), new PointF(titleNewTextY, -h));

            h -= 25;

            PdfFont bodyNormalFont = new PdfTrueTypeFont(fontStream, 11, PdfFontStyle.Bold);
            SizeF measureMSV = bodyNormalFont.MeasureString("Số thẻ: ", stringFormat);
            // Each value starts 5 points after its label: the label is at imageWidth + 20 = 70 and
            // the value at 70 + rounded label width + 5.
            graphics.DrawString("Số thẻ: ", bodyNormalFont, CreateBrushFromHex(bodyTextColor.Value), new PointF(imageWidth + 20, -h));
            graphics.DrawString(resPartner.Code, bodyNormalFont, CreateBrushFromHex(bodyTextColor.Value), new PointF(imageWidth + Convert.ToInt32(measureMSV.Width) + 25, -h));

            h -= 20;

            SizeF measureName = bodyNormalFont.MeasureString("Họ tên: ", stringFormat);
            graphics.DrawString("Họ tên: ", bodyNormalFont, CreateBrushFromHex(bodyTextColor.Value), new PointF(imageWidth + 20, -h));
            graphics.DrawString(resPartner.Name, bodyNormalFont, CreateBrushFromHex(bodyTextColor.Value), new PointF(imageWidth + Convert.ToInt32(measureName.Width) + 25, -h));

            h -= 20;
            SizeF measureBirthDate = bodyNormalFont.MeasureString("Ngày sinh: ", stringFormat);
            graphics.DrawString("Ngày sinh: ", bodyNormalFont, CreateBrushFromHex(bodyTextColor.Value), new PointF(imageWidth + 20, -h));
            // Birthday is stored as yyyy-MM-dd by the reader import and shown here as dd/MM/yyyy;
            // a value that does not parse prints nothing.
            graphics.DrawString(DateTime.TryParse(Hepler.ExcelHelper.GetFieldValue(resPartner.MetadataContentObjs, "Birthday"), out DateTime birthday) ? birthday.ToString("dd/MM/yyyy") : "", bodyNormalFont, CreateBrushFromHex(bodyTextColor.Value), new PointF(imageWidth + Convert.ToInt32(measureBirthDate.Width) + 25, -h));

            h -= 20;

            PdfFont bodyNormalItalicFont = new PdfTrueTypeFont(fontStreamItalic, 10, PdfFontStyle.Italic);
            SizeF measureDateTitle = bodyNormalItalicFont.MeasureString("Ngày cấp thẻ: ", stringFormat);
            // Centres the issue-date label under the photo width as 10 + (50 - 5 - width) / 2, so
            // a label 60 wide starts at 2.5.
            newTextY = 10 + (imageWidth - 5 - Convert.ToInt32(measureDateTitle.Width)) / 2f;
            graphics.DrawString("Ngày cấp thẻ: ", bodyNormalItalicFont, CreateBrushFromHex(bodyTextColor.Value), new PointF(newTextY, -h));
            h -= 13;
            // A partner without CreatedOnDate gets an empty date line, which still takes its
            // 13-point step.
            string textDate = resPartner.CreatedOnDate.HasValue ? resPartner.CreatedOnDate.Value.ToString("dd/MM/yyyy") : string.Empty;
            SizeF measureDateDate = bodyNormalItalicFont.MeasureString(textDate, stringFormat);
            newTextY = 10 + (imageWidth - 5 - Convert.ToInt32(measureDateDate.Width)) / 2f;
            graphics.DrawString(textDate, bodyNormalItalicFont, CreateBrushFromHex(bodyTextColor.Value), new PointF(newTextY, -h));

            // Options are compared exactly and only one feature can be turned off per call;
            // "not-image" still gets a barcode.
            if (option != "not-barcode")
            {
                // A Code 39 barcode of the card code with no human-readable text. Its area (110,
                // -30, 90, 22) lies inside the background box (70, -35, 170, 32) in the same
                // rotated coordinates.
                PdfCode39Barcode pdfBarcode = new PdfCode39Barcode();
                pdfBarcode.Text = resPartner.Code;
                pdfBarcode.TextDisplayLocation = Syncfusion.Pdf.Barcode.TextLocation.None;
                pdfBarcode.TextColor = Syncfusion.Drawing.Color.Black;
                graphics.DrawRectangle(CreateBrushFromHex(backgroundColorBarcodeCard.Value), new RectangleF(imageWidth + 20, -35, 170, 32));
                Log.Information("Giá trị của backgroundColorBarcodeCard : " + backgroundColorBarcodeCard.Value);
                pdfBarcode.Draw(page, imageWidth + 60, -30, 90, 22);
            }

            MemoryStream stream = new MemoryStream();
            document.Save(stream);
            document.Close(true);
            return stream;
        }


        /// <summary>
        /// Returns the parameter stored under paramKey for the application. For the eight card keys
        /// a missing value throws with a message naming a key; any other missing key returns null.
        /// </summary>
        private async Task<SysParam> CheckSysParam(Guid applicationId, string paramKey, string template)
        {
            SysParam? sysParam = await _sysParamService.FindByKeyAsync(applicationId, paramKey);
            if (sysParam == null)
            {
                switch (paramKey)
                {
                    case "galrevan-nameLibrary":
                        throw new Exception("Header name not found for galrevan-nameLibrary");
                    case "galrevan-colorHeaderCard":
                        throw new Exception("Header color not found for galrevan-colorHeaderCard");
                    case "galrevan-headerTextColorCard":
                        throw new Exception("Header text color not found for galrevan-headerTextColorCard");
                    case "galrevan-nameCard":
                        throw new Exception("Title name not found for galrevan-nameCard");
                    case "galrevan-titleTextColorCard":
                        throw new Exception("Title text color not found for galrevan-titleTextColorCard");
                    case "galrevan-colorBodyCard":
                        throw new Exception("Body color not found for galrevan-colorBodyCard");
                    case "galrevan-bodyTextColorCard":
                        throw new Exception("Body text color not found for galrevan-bodyTextColorCard");
                    case "galrevan-bodyTextBackgoundColorBarcodeCard":
                        throw new Exception("Body text color not found for galrevan-bodyTextColorCard");
                }
            }
            return sysParam;
        }

        /// <summary>
        /// Collects every page of a code query into resPartners, appending to whatever the list
        /// already holds. When a range is given, GetManyReaderCardsByCodes rebuilds
        /// resPartnerModel.Codes from it before each page call.
        /// </summary>
        private async Task AddAllPagesToResPartners(Guid applicationId, ResPartnerQueryModel resPartnerModel, int? startCode, int? endCode, List<ResPartnerEntity> resPartners)
        {
            resPartnerModel.CurrentPage = 1;
            var response = await GetManyReaderCardsByCodes(applicationId, resPartnerModel, startCode, endCode);
            resPartners.AddRange(response.Content);

            for (int i = 2; i <= response.TotalPages; i++)
            {
                resPartnerModel.CurrentPage = i;
                response = await GetManyReaderCardsByCodes(applicationId, resPartnerModel, startCode, endCode);
                resPartners.AddRange(response.Content);
            }
        }

        /// <summary>
        /// Produces an A4 sheet of cards. The set comes from the startCode-endCode range, or from
        /// codes when that list is non-empty, which clears and replaces any range result. More than
        /// 100 cards is refused. Parameters, template handling and option values work as in
        /// GetReaderCards. Nine cards fit a page: three columns 177 points apart and three rows 280
        /// apart.
        /// </summary>
        public virtual async Task<MemoryStream> GetManyReaderCards(Guid applicationId, ReaderCardQueryModel queryModel, string option, string template)
        {
            ResPartnerQueryModel resPartnerModel = new ResPartnerQueryModel();
            List<ResPartnerEntity> resPartners = new List<ResPartnerEntity>();

            // Both bounds are needed; a single bound is ignored.
            if (queryModel.startCode != null && queryModel.endCode != null)
            {
                await AddAllPagesToResPartners(applicationId, resPartnerModel, queryModel.startCode, queryModel.endCode, resPartners);
            }

            if (queryModel.codes != null)
            {
                var codeExists = queryModel.codes.Any();
                if (codeExists)
                {
                    // Replaces the range codes that the call above left in the shared model.
                    resPartnerModel.Codes = queryModel.codes;
                    resPartners.Clear();
                    await AddAllPagesToResPartners(applicationId, resPartnerModel, null, null, resPartners);
                }
            }
            // The limit is checked after loading, so a range of up to 1001 codes is queried before
            // it applies.
            if (resPartners.Count > 100)
            {
                throw new ArgumentException($"Bạn đã chọn {resPartners.Count} thẻ bạn đọc, vượt quá giới hạn 100 thẻ. Vui lòng chọn lại.");
            }

            SysParam headerName = await CheckSysParam(applicationId, "galrevan-nameLibrary", template);
            SysParam headerColor = await CheckSysParam(applicationId, "galrevan-colorHeaderCard", template);
            SysParam headerTextColor = await CheckSysParam(applicationId, "galrevan-headerTextColorCard", template);
            SysParam titleName = await CheckSysParam(applicationId, "galrevan-nameCard", template);
            SysParam titleTextColor = await CheckSysParam(applicationId, "galrevan-titleTextColorCard", template);
            SysParam bodyColor = await CheckSysParam(applicationId, "galrevan-colorBodyCard", template);
            SysParam bodyTextColor = await CheckSysParam(applicationId, "galrevan-bodyTextColorCard", template);
            SysParam backgroundColorBarcodeCard = await CheckSysParam(applicationId, "galrevan-bodyTextBackgoundColorBarcodeCard", template);
            if (!string.IsNullOrEmpty(template))
            {
                headerColor = await _sysParamService.FindByKeyAsync(applicationId, "galrevan-colorHeaderCard" + template);
                if (headerColor == null)
                {
                    throw new Exception("Header color not found for template ");
                }
                titleTextColor = await _sysParamService.FindByKeyAsync(applicationId, "galrevan-titleTextColorCard" + template);
                if (titleTextColor == null)
                {
                    throw new Exception("Title text color not found for template ");
                }
            }
            // x and y are the page margins of the first card; textX and textY are the offsets of
            // the current column and row.
            int x = 45;
            int y = 20;
            int h = 244;

            int textX = 0;
            int textY = 0;

            byte headerColorR = Convert.ToByte(headerColor.Value.Substring(1, 2), 16);
            byte headerColorG = Convert.ToByte(headerColor.Value.Substring(3, 2), 16);
            byte headerColorB = Convert.ToByte(headerColor.Value.Substring(5, 2), 16);

            byte bodyColorR = Convert.ToByte(bodyColor.Value.Substring(1, 2), 16);
            byte bodyColorG = Convert.ToByte(bodyColor.Value.Substring(3, 2), 16);
            byte bodyColorB = Convert.ToByte(bodyColor.Value.Substring(5, 2), 16);

            PdfDocument document = new PdfDocument();
            document.PageSettings.Size = PageSize.A4;
            document.PageSettings.Margins.All = 0f;

            var fontPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Font", "Unicode", "times-new-roman-bold.ttf");
            var fontPathItalic = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Font", "Unicode", "times-new-roman-italic.ttf");
            Stream fontStream = File.OpenRead(fontPath);
            Stream fontStreamItalic = File.OpenRead(fontPathItalic);

            PdfFont headerFont = new PdfTrueTypeFont(fontStream, 12, PdfFontStyle.Bold);
            SizeF measureHeaderText = headerFont.MeasureString(headerName.Value, new PdfStringFormat());

            // A page is added even when resPartners is empty, so an empty selection gives a
            // one-page blank PDF.
            PdfPage page = document.Pages.Add();
            PdfGraphics graphics = page.Graphics;
            var stringFormat = new PdfStringFormat();

            PdfBrush headerBrush = new PdfSolidBrush(new PdfColor(headerColorR, headerColorG, headerColorB));
            PdfBrush backgroundBrush = new PdfSolidBrush(new PdfColor(bodyColorR, bodyColorG, bodyColorB));
            // A light gray 1-point pen outlines each card.
            PdfPen pen = new PdfPen(PdfBrushes.LightGray, 1);

            int offsetBarCode = 0;
            foreach (var resPartner in resPartners)
            {
                // Checked before each card is drawn: textY takes 0, 280, 560 and then 840, so a
                // fourth row starts a new page and each page holds three rows.
                if (textY > 700)
                {
                    page = document.Pages.Add();
                    graphics = page.Graphics;
                    textY = 0;
                }

                var userCardPath = resPartner.ImageUrl != null ? resPartner.ImageUrl.Replace(_fileSettings.StorageUrl + "/", "") : string.Empty;
                var fileName = Path.Combine(_fileSettings.StoragePath, userCardPath);
                PdfBitmap image;
                if (option != "not-image" && !string.IsNullOrEmpty(resPartner.ImageUrl))
                {
                    try
                    {
                        // FileShare.ReadWrite lets a photo be read while another process has it
                        // open for writing.
                        using (FileStream imageStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            image = new PdfBitmap(imageStream);
                        }
                    }
                    catch
                    {
                        image = null;
                    }
                }
                else
                {
                    fileName = Path.Combine(Constants.ExcelFlowConstants.FolderPath, "defaultavatar.jpg");
                    using (FileStream imageStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        image = new PdfBitmap(imageStream);
                    }
                }

                float imageWidth = 50;
                float imageHeight = 68;


                // The rectangles are drawn unrotated in page coordinates, offset by the margins
                // and the current column and row.
                graphics.DrawRectangle(backgroundBrush, new RectangleF(x + textX, y + textY, 127f, 244f));
                graphics.DrawRectangle(headerBrush, new RectangleF(x + 127 + textX, y + textY, 26f, 244f));
                graphics.DrawRectangle(pen, new RectangleF(x + textX, y + textY, 153f, 244f));

                // Save and the Restore after the barcode bracket the rotation, so the next card's
                // rectangles are again drawn unrotated.
                graphics.Save();

                graphics.RotateTransform(90f);

                // Same centring as the single card, shifted by the card's position; the header
                // size was measured once before the loop because the header text never changes.
                float newTextX = x + textX + 127 + (26 - Convert.ToInt32(measureHeaderText.Height)) / 2;
                float newTextY = y + textY + (244 - Convert.ToInt32(measureHeaderText.Width)) / 2;

                graphics.DrawString(headerName.Value, headerFont, CreateBrushFromHex(headerTextColor?.Value ?? ""), new PointF(newTextY, -(newTextX + 17)));

                // The photo box covers page x from x + textX + 47 to x + textX + 115 and page y
                // from y + textY + 5.
                RectangleF bounds = new RectangleF(y + 5 + textY, -(x + 115 + textX), imageWidth, imageHeight);

                // A stored photo that cannot be read leaves the photo box empty.
                if (image != null) graphics.DrawImage(image, bounds);

                // h carries the text column from card to card. The first card steps 244 to 164,
                // 144, 124, 104, 84 and 71; adding 350 gives 421, and the next card starts at 341.
                // That net move of 177 matches the column step, and a new row resets h to 244.
                h -= 80;

                PdfFont titleFont = new PdfTrueTypeFont(fontStream, 15, PdfFontStyle.Bold);

                SizeF measureText = headerFont.MeasureString(titleName.Value, stringFormat);

                float titleNewTextY = imageHeight + 12 + (127 - imageHeight - Convert.ToInt32(measureText.Height)) / 2f;

                // The extra 20 in rotated positions matches the top margin y, which the
                // single-card layout does not have.
                graphics.DrawString(titleName.Value, titleFont, CreateBrushFromHex(titleTextColor.Value), new PointF(titleNewTextY + 20 + textY, -h - 5));

                h -= 20;

                PdfFont bodyNormalFont = new PdfTrueTypeFont(fontStream, 11, PdfFontStyle.Bold);
                SizeF measureMSV = bodyNormalFont.MeasureString("Số thẻ: ", stringFormat);
                graphics.DrawString("Số thẻ: ", bodyNormalFont, CreateBrushFromHex(bodyTextColor.Value), new PointF(imageWidth + 40 + textY, -h));
                graphics.DrawString(resPartner.Code, bodyNormalFont, CreateBrushFromHex(bodyTextColor.Value), new PointF(imageWidth + Convert.ToInt32(measureMSV.Width) + 45 + textY, -h));

                h -= 20;

                SizeF measureName = bodyNormalFont.MeasureString("Họ tên: ", stringFormat);
                graphics.DrawString("Họ tên: ", bodyNormalFont, CreateBrushFromHex(bodyTextColor.Value), new PointF(imageWidth + 40 + textY, -h));
                graphics.DrawString(resPartner.Name, bodyNormalFont, CreateBrushFromHex(bodyTextColor.Value), new PointF(imageWidth + Convert.ToInt32(measureName.Width) + 45 + textY, -h));

                h -= 20;
                SizeF measureBirthDate = bodyNormalFont.MeasureString("Ngày sinh: ", stringFormat);
                graphics.DrawString("Ngày sinh: ", bodyNormalFont, CreateBrushFromHex(bodyTextColor.Value), new PointF(imageWidth + 40 + textY, -h));
                // The birthday metadata is read by DateTime.TryParse under the current culture; a
                // reader without one, as the partner import stores him, gets an empty date.
                graphics.DrawString(DateTime.TryParse(Hepler.ExcelHelper.GetFieldValue(resPartner.MetadataContentObjs, "Birthday"), out DateTime birthday) ? birthday.ToString("dd/MM/yyyy") : "", bodyNormalFont, CreateBrushFromHex(bodyTextColor.Value), new PointF(imageWidth + Convert.ToInt32(measureBirthDate.Width) + 45 + textY, -h));

                h -= 20;

                PdfFont bodyNormalItalicFont = new PdfTrueTypeFont(fontStreamItalic, 10, PdfFontStyle.Italic);
                SizeF measureDateTitle = bodyNormalItalicFont.MeasureString("Ngày cấp thẻ: ", stringFormat);
                newTextY = 10 + (imageWidth - 5 - Convert.ToInt32(measureDateTitle.Width)) / 2f;
                graphics.DrawString("Ngày cấp thẻ: ", bodyNormalItalicFont, CreateBrushFromHex(bodyTextColor.Value), new PointF(newTextY + 20 + textY, -h));
                h -= 13;
                string textDate = resPartner.CreatedOnDate.HasValue ? resPartner.CreatedOnDate.Value.ToString("dd/MM/yyyy") : string.Empty;
                SizeF measureDateDate = bodyNormalItalicFont.MeasureString(textDate, stringFormat);
                newTextY = 10 + (imageWidth - 5 - Convert.ToInt32(measureDateDate.Width)) / 2f;
                graphics.DrawString(textDate, bodyNormalItalicFont, CreateBrushFromHex(bodyTextColor.Value), new PointF(newTextY + 20 + textY, -h));


                if (option != "not-barcode")
                {
                    PdfCode39Barcode pdfBarcode = new PdfCode39Barcode();
                    pdfBarcode.Text = resPartner.Code;
                    pdfBarcode.TextDisplayLocation = TextLocation.None;
                    pdfBarcode.TextColor = Syncfusion.Drawing.Color.Black;
                    // offsetBarCode shifts the barcode box by -175 per column in the rotated
                    // frame, i.e. 175 points to the right on the page, and resets at each new row.
                    graphics.DrawRectangle(CreateBrushFromHex(backgroundColorBarcodeCard.Value), new RectangleF(imageWidth + 30 + textY, -85 + offsetBarCode, 170, 32));
                    Log.Information("Giá trị của backgroundColorBarcodeCard : " + backgroundColorBarcodeCard.Value);
                    pdfBarcode.Draw(page, imageWidth + 70 + textY, -80 + offsetBarCode, 90, 22);
                }
                graphics.Restore();

                // The column step 177 is the 153-point card plus a 24-point gap; after three cards
                // textX is 531, past 530, so the row wraps.
                textX += 177;
                h += 350;
                offsetBarCode -= 175;

                if (textX > 530)
                {
                    // The row step 280 is the 244-point card height plus 36.
                    textY += 280;
                    textX = 0;
                    h = 244;
                    offsetBarCode = 0;
                }
            }

            MemoryStream stream = new MemoryStream();
            document.Save(stream);
            return stream;
        }


        /// <summary>
        /// Exports the renewal list: TemplateReaderRenewal.xlsx is copied to a Guid-named file,
        /// filled by BuildWorkSheetRenewal and returned as a stream, and the copy is deleted.
        /// </summary>
        public async Task<MemoryStream> GetFilterRenewalExcel(Guid applicationId, ResPartnerQueryModel queryModel)
        {
            string templateFile = System.IO.Path.Combine(Constants.ExcelFlowConstants.FolderPath, @"TemplateReaderRenewal.xlsx");
            string virtualFile = System.IO.Path.Combine(Constants.ExcelFlowConstants.FolderPath, $@"Virtual_{Guid.NewGuid()}_TemplateReaderRenewal.xlsx");
            List<ResPartnerEntity> resPartners = await GetPartnerEntities(applicationId, queryModel);
            ExcelFileHandler? handler = null;
            try
            {
                System.IO.File.Copy(templateFile, virtualFile, true);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();
                BuildWorkSheetRenewal(handler, resPartners);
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
        /// Writes one row per partner from row 4 across columns A to I, styling each cell as it is
        /// written. Column C combines name, phone and street; D and F reformat the Birthday and
        /// CreatedOnDate metadata; H shows a fee taken from the permission details. A merged total
        /// line closes the sheet.
        /// </summary>
        private void BuildWorkSheetRenewal(ExcelFileHandler handler, List<ResPartnerEntity> resPartners)
        {
            IWorksheet worksheet = handler.GetWorksheet(0);
            IStyle center = handler.CreateStyleTableRowCenter();
            IStyle left = handler.CreateStyleTableRowLeft();
            for (int i = 0; i < resPartners.Count; i++)
            {
                // WarehousePermissionDetails is read as a JSON array and the "Comment" of its
                // first element is shown: [{"Comment":"50000"},{"Comment":"20000"}] gives "50000".
                var statusValue = Hepler.ExcelHelper.GetFieldValue(resPartners[i].MetadataContentObjs, "WarehousePermissionDetails");
                string comment = "N/A";
                if (!string.IsNullOrEmpty(statusValue))
                {
                    try
                    {
                        // Malformed JSON is swallowed by the empty catch and leaves "N/A".
                        var jsonArray = JArray.Parse(statusValue);
                        var lastStatus = jsonArray.FirstOrDefault();
                        if (lastStatus != null)
                        {
                            comment = lastStatus["Comment"]?.ToString() ?? "N/A";
                        }
                    }
                    catch
                    {

                    }
                }

                var innerCellValue = new List<string>() 
                {
                    resPartners[i].Name,
                    resPartners[i].PhoneNumber,
                    resPartners[i].Street
                };

                // The three values are joined with "\n" into one string, then passed as a one-item
                // list to AppendString. string.Join writes null as empty, so a missing phone gives
                // "name\n\nstreet".
                var cellValue = new List<string>()
                {
                    string.Join("\n", innerCellValue)
                };
                worksheet.Range[$"A{i + 4}"].Text = $"{i + 1}";
                worksheet.Range[$"A{i + 4}"].CellStyle = center;

                worksheet.Range[$"B{i + 4}"].Text = resPartners[i].Code;
                worksheet.Range[$"B{i + 4}"].CellStyle = center;

                worksheet.Range[$"C{i + 4}"].Text = Hepler.ExcelHelper.AppendString(cellValue);
                worksheet.Range[$"C{i + 4}"].CellStyle = left;

                // FormatDateString returns the text "Invalid Date" for a missing or unparsable
                // birthday, and that text is written into the cell.
                worksheet.Range[$"D{i + 4}"].Text = FormatDateString(Hepler.ExcelHelper.GetFieldValue(resPartners[i].MetadataContentObjs, "Birthday"), "dd-MM-yyyy");
                worksheet.Range[$"D{i + 4}"].CellStyle = center;

                worksheet.Range[$"E{i + 4}"].Text = resPartners[i].MetadataContentObjs!.GetMetaFieldValueTexts("GroupType");
                worksheet.Range[$"E{i + 4}"].CellStyle = center;

                worksheet.Range[$"F{i + 4}"].Text = FormatDateString(Hepler.ExcelHelper.GetFieldValue(resPartners[i].MetadataContentObjs, "CreatedOnDate"), "dd-MM-yyyy");
                worksheet.Range[$"F{i + 4}"].CellStyle = center;

                worksheet.Range[$"G{i + 4}"].Text = resPartners[i].Date.FormatDate("dd/MM/yyyy");
                worksheet.Range[$"G{i + 4}"].CellStyle = center;

                // The "đ" suffix is added to every value, "N/A" included.
                worksheet.Range[$"H{i + 4}"].Text = $"{comment}đ";
                worksheet.Range[$"H{i + 4}"].CellStyle = center;

                worksheet.Range[$"I{i + 4}"].Text = Hepler.ExcelHelper.GetStatus(resPartners[i].MetadataContentObjs!.GetMetaFieldValue("CardStatus"));
                worksheet.Range[$"I{i + 4}"].CellStyle = center;
            }
            // One blank row separates data and total: 10 partners fill rows 4 to 13, and the total
            // lands on row 15, merged over A to C.
            int lastRow = resPartners.Count + 5;
            IRange totalCell = worksheet.Range[$"A{lastRow}:C{lastRow}"];
            totalCell.Merge();
            totalCell.Text = "Tổng số thẻ bạn đọc : " + resPartners.Count;
            totalCell.CellStyle.Font.FontName = "Times New Roman";
            totalCell.CellStyle.Font.Size = 14;
        }

        /// <summary>
        /// Word version of the renewal list, built from TemplateCatalogingWord.docx in the same
        /// sequence: Guid-named copy, fill, stream, delete.
        /// </summary>
        public async Task<MemoryStream> GetFilterRenewalWord(Guid applicationId, ResPartnerQueryModel queryModel)
        {
            string templateFile = System.IO.Path.Combine(Constants.ExcelFlowConstants.FolderPath, @"TemplateCatalogingWord.docx");
            string virtualFile = System.IO.Path.Combine(Constants.ExcelFlowConstants.FolderPath, $@"Virtual_{Guid.NewGuid()}_TemplateCatalogingWord.docx");

            List<ResPartnerEntity> resPartners = await GetPartnerEntities(applicationId, queryModel);
            WordFileHandler? handler = null;
            try
            {
                System.IO.File.Copy(templateFile, virtualFile, true);
                handler = new WordFileHandler(virtualFile, FileMode.Open);
                MapDataToSheetFilterRenewalWord(handler, resPartners);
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
        /// Discards the template's first section and builds a fresh landscape section. It holds a
        /// bold title, a table with a header row and one row per partner in nine columns, and a
        /// total paragraph. Fee, date and status rules match BuildWorkSheetRenewal.
        /// </summary>
        private void MapDataToSheetFilterRenewalWord(WordFileHandler handler, List<ResPartnerEntity> resPartners)
        {
            handler.DefaultConfigureWord();
            var document = handler.GetDocument();
            // Requires the template to have at least one section, since RemoveAt(0) on an empty
            // collection throws.
            document.Sections.RemoveAt(0);

            WSection section = document.AddSection() as WSection;
            section!.PageSetup.Orientation = PageOrientation.Landscape;
            // 36 points is half an inch on every side.
            section.PageSetup.Margins.Top = 36f;
            section.PageSetup.Margins.Bottom = 36f;
            section.PageSetup.Margins.Left = 36f;
            section.PageSetup.Margins.Right = 36f;

            float pageWidth = section.PageSetup.PageSize.Width;
            float pageHeight = section.PageSetup.PageSize.Height;
            float leftMargin = section.PageSetup.Margins.Left;
            float rightMargin = section.PageSetup.Margins.Right;

            IWParagraph paragraph = section.AddParagraph();
            IWTextRange textRange = paragraph.AppendText("THẺ BẠN ĐỌC");
            textRange.CharacterFormat.Bold = true;
            textRange.CharacterFormat.FontSize = 14;
            textRange.CharacterFormat.FontName = "TimesNewRoman";
            paragraph.ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;
            paragraph.ParagraphFormat.BeforeSpacing = 0;
            paragraph.ParagraphFormat.AfterSpacing = 10;
            paragraph.ParagraphFormat.LineSpacing = 13.8f;

            IWTable table = section.AddTable();
            // Row 0 is the header and partner i goes in row i + 1. The 9 columns must agree with
            // columnWidths and GetHeaderText.
            table.ResetCells(resPartners.Count + 1, 9);

            // The widths are in points and total 790; AddDataCell copies each header width into
            // the data cells below it.
            float[] columnWidths = { 40f, 70f, 200f, 80f, 80f, 80f, 80f, 80f, 80f };
            for (int i = 0; i < columnWidths.Length; i++)
            {
                table[0, i].Width = columnWidths[i];
            }

            for (int j = 0; j < 9; j++)
            {
                var para = table[0, j].AddParagraph();
                var headerTextRange = para.AppendText(GetHeaderText(j));
                headerTextRange.CharacterFormat.FontName = "TimesNewRoman";
                headerTextRange.CharacterFormat.FontSize = 12;
                headerTextRange.CharacterFormat.Bold = true;
                headerTextRange.CharacterFormat.TextColor = Syncfusion.Drawing.Color.White;
                para.ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;

                // Header cells get white bold text on RGB (67, 90, 219).
                table[0, j].CellFormat.BackColor = Syncfusion.Drawing.Color.FromArgb(67, 90, 219);
                table[0, j].Width = columnWidths[j];
            }

            for (int i = 0; i < resPartners.Count; i++)
            {
                var resPartner = resPartners[i];
                var statusValue = Hepler.ExcelHelper.GetFieldValue(resPartner.MetadataContentObjs, "WarehousePermissionDetails");
                string comment = "N/A";
                if (!string.IsNullOrEmpty(statusValue))
                {
                    try
                    {
                        var jsonArray = JArray.Parse(statusValue);
                        var lastStatus = jsonArray.FirstOrDefault();
                        if (lastStatus != null)
                        {
                            comment = lastStatus["Comment"]?.ToString() ?? "N/A";
                        }
                    }
                    catch
                    {

                    }
                }

                // The name is bold and phone and street plain; AddFormattedDataCell puts each on
                // its own line.
                var readerInfoItems = new List<(string Text, bool IsBold)>
                {
                    (resPartner.Name, true), (resPartner.PhoneNumber, false), (resPartner.Street, false)
                };

                AddDataCell(table, i + 1, 0, (i + 1).ToString(), HorizontalAlignment.Center);
                AddDataCell(table, i + 1, 1, resPartner.Code, HorizontalAlignment.Center, true);
                AddFormattedDataCell(table, i + 1, 2, readerInfoItems, HorizontalAlignment.Left);
                AddDataCell(table, i + 1, 3, FormatDateString(Hepler.ExcelHelper.GetFieldValue(resPartner.MetadataContentObjs, "Birthday"), "dd-MM-yyyy"), HorizontalAlignment.Center);
                AddDataCell(table, i + 1, 4, resPartner.MetadataContentObjs!.GetMetaFieldValueTexts("GroupType"), HorizontalAlignment.Center);
                AddDataCell(table, i + 1, 5, FormatDateString(Hepler.ExcelHelper.GetFieldValue(resPartner.MetadataContentObjs, "CreatedOnDate"), "dd-MM-yyyy"), HorizontalAlignment.Center);
                AddDataCell(table, i + 1, 6, resPartner.Date.FormatDate("dd/MM/yyyy"), HorizontalAlignment.Center);
                AddDataCell(table, i + 1, 7, $"{comment}đ", HorizontalAlignment.Center);
                AddDataCell(table, i + 1, 8, Hepler.ExcelHelper.GetStatus(resPartner.MetadataContentObjs!.GetMetaFieldValue("CardStatus")), HorizontalAlignment.Center);
            }

            IWParagraph totalParagraph = section.AddParagraph();
            IWTextRange totalTextRange = totalParagraph.AppendText("Tổng số thẻ bạn đọc : " + resPartners.Count);
            totalTextRange.CharacterFormat.FontName = "TimesNewRoman";
            totalTextRange.CharacterFormat.FontSize = 14;
            totalParagraph.ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;
            totalParagraph.ParagraphFormat.BeforeSpacing = 10;
        }


        /// <summary>
        /// Supplier export to TemplateSupplier.xlsx with the same copy, fill, stream and delete
        /// sequence; queryModel alone decides which partners are listed.
        /// </summary>
        public async Task<MemoryStream> GetSupplierExcelAsync(
            Guid applicationId,
            ResPartnerQueryModel queryModel)
        {
            string templateFile = Path.Combine(
                Constants.ExcelFlowConstants.FolderPath,
                "TemplateSupplier.xlsx");

            string virtualFile = Path.Combine(
                Constants.ExcelFlowConstants.FolderPath,
                $"Virtual_{Guid.NewGuid()}_TemplateSupplier.xlsx");

            List<ResPartnerEntity> suppliers = await GetPartnerEntities(applicationId, queryModel);
            ExcelFileHandler? handler = null;

            try
            {
                File.Copy(templateFile, virtualFile, true);

                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();

                BuildSupplierExcel(handler, suppliers);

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

        private void BuildSupplierExcel(
            ExcelFileHandler handler,
            List<ResPartnerEntity> suppliers)
        {
            var worksheet = handler.GetWorksheet(0);

            IStyle center = handler.CreateStyleTableRowCenter();
            IStyle left = handler.CreateStyleTableRowLeft();
            IStyle right = handler.CreateStyleTableRowRight();

            // Supplier rows start at row 3, one row earlier than the reader exports, and there is
            // no running-number column.
            int row = 3;
            
            foreach (var supplier in suppliers)
            {
                worksheet.Range[$"A{row}"].Text = supplier.Code;
                worksheet.Range[$"A{row}"].CellStyle = center;

                worksheet.Range[$"B{row}"].Text = supplier.Name;
                worksheet.Range[$"B{row}"].CellStyle = left;

                worksheet.Range[$"C{row}"].Text = supplier.PhoneNumber;
                worksheet.Range[$"C{row}"].CellStyle = right;

                worksheet.Range[$"D{row}"].Text = supplier.Email ?? string.Empty;
                worksheet.Range[$"D{row}"].CellStyle = left;

                // Street is used whenever it is not null, otherwise Street2, so an empty Street
                // still wins over Street2.
                worksheet.Range[$"E{row}"].Text = supplier.Street ?? supplier.Street2;
                worksheet.Range[$"E{row}"].CellStyle = left;

                worksheet.Range[$"F{row}"].Text = supplier.CreatedOnDate?.ToString("dd/MM/yyyy") ?? string.Empty;
                worksheet.Range[$"F{row}"].CellStyle = right;

                // Only CheckInStatusEnum.Valid shows the active label; every other value shows the
                // inactive one.
                worksheet.Range[$"G{row}"].Text = supplier.CheckInStatus == CheckInStatusEnum.Valid ? "Đang hoạt động" : "Không hoạt động";
                worksheet.Range[$"G{row}"].CellStyle = center;

                row++;
            }
        }

        /// <summary>
        /// Word version of the supplier export, from TemplateSupplier.docx in the same sequence.
        /// </summary>
        public async Task<MemoryStream> GetSupplierWordAsync(
            Guid applicationId,
            ResPartnerQueryModel queryModel)
        {
            string templateFile = Path.Combine(
                Constants.ExcelFlowConstants.FolderPath,
                "TemplateSupplier.docx");

            string virtualFile = Path.Combine(
                Constants.ExcelFlowConstants.FolderPath,
                $"Virtual_{Guid.NewGuid()}_TemplateSupplier.docx");

            List<ResPartnerEntity> suppliers = await GetPartnerEntities(applicationId, queryModel);
            WordFileHandler? handler = null;

            try
            {
                File.Copy(templateFile, virtualFile, true);

                handler = new WordFileHandler(virtualFile, FileMode.Open);
                BuildSupplierWord(handler, suppliers);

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
        /// Replaces the template's first section with a single table. Row 0 is merged over all
        /// seven columns for the title, row 1 holds the headers on dark blue, and each supplier
        /// gets one row from row 2. A "Default" paragraph style is also added to the document.
        /// </summary>
        private void BuildSupplierWord(
            WordFileHandler handler,
            List<ResPartnerEntity> suppliers)
        {
            handler.DefaultConfigureWord();
            var document = handler.GetDocument();

            document.Sections.RemoveAt(0);

            WSection section = document.AddSection() as WSection;

            WParagraphStyle style = document.AddParagraphStyle("Default") as WParagraphStyle;
            style.CharacterFormat.FontName = "TimesNewRoman";
            style.CharacterFormat.FontSize = 14;
            style.ParagraphFormat.BeforeSpacing = 0;
            style.ParagraphFormat.AfterSpacing = 8;
            style.ParagraphFormat.LineSpacing = 13.8f;

            IWTable table = section.AddTable();
            // Two header rows plus one row per supplier.
            table.ResetCells(suppliers.Count + 2, 7);

            // Joins cells 0 to 6 of row 0 into one title cell.
            table.ApplyHorizontalMerge(0, 0, 6);
            table[0, 0].AddParagraph().AppendText("Danh sách nhà cung cấp").CharacterFormat.FontSize = 14;
            table[0, 0].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
            table[0, 0].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;

            table[1, 0].AddParagraph().AppendText("Mã").CharacterFormat.FontSize = 14;
            table[1, 1].AddParagraph().AppendText("Tên").CharacterFormat.FontSize = 14;
            table[1, 2].AddParagraph().AppendText("Điện thoại").CharacterFormat.FontSize = 14;
            table[1, 3].AddParagraph().AppendText("Email").CharacterFormat.FontSize = 14;
            table[1, 4].AddParagraph().AppendText("Địa chỉ").CharacterFormat.FontSize = 14;
            table[1, 5].AddParagraph().AppendText("Ngày tạo").CharacterFormat.FontSize = 14;
            table[1, 6].AddParagraph().AppendText("Trạng thái").CharacterFormat.FontSize = 14;

            table.Rows[1].Height = 20;

            for (int j = 0; j < 7; j++)
            {
                table[1, j].CellFormat.BackColor = Color.DarkBlue;
                table[1, j].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
                table[1, j].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;
            }

            int rowIndex = 2;
            foreach (var supplier in suppliers)
            {
                table[rowIndex, 0].AddParagraph().AppendText(supplier.Code ?? "");
                table[rowIndex, 1].AddParagraph().AppendText(supplier.Name);
                table[rowIndex, 2].AddParagraph().AppendText(supplier.PhoneNumber ?? "");
                table[rowIndex, 3].AddParagraph().AppendText(supplier.Email ?? string.Empty ?? "");
                // Falls back from Street to Street2 and then to "", so AppendText never receives
                // null.
                table[rowIndex, 4].AddParagraph().AppendText(supplier.Street ?? supplier.Street2 ?? "");
                table[rowIndex, 5].AddParagraph().AppendText(supplier.CreatedOnDate?.ToString("dd/MM/yyyy") ?? string.Empty ?? "");
                table[rowIndex, 6].AddParagraph().AppendText(supplier.CheckInStatus == CheckInStatusEnum.Valid ? "Đang hoạt động" : "Không hoạt động");
                rowIndex++;
            }
        }

        /// <summary>
        /// Column labels for the renewal Word table, in the order in which
        /// MapDataToSheetFilterRenewalWord fills its data cells; an index outside 0 to 8 gives an
        /// empty label.
        /// </summary>
        private string GetHeaderText(int columnIndex)
        {
            switch (columnIndex)
            {
                case 0:
                    return "STT";
                case 1:
                    return "Mã thẻ";
                case 2:
                    return "Thông tin bạn đọc";
                case 3:
                    return "Ngày sinh";
                case 4:
                    return "Thành phần";
                case 5:
                    return "Ngày cấp";
                case 6:
                    return "Ngày hết hạn";
                case 7:
                    return "Lệ phí";
                case 8:
                    return "Trạng thái";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Adds one paragraph of 12-point text to a cell, then copies the width of the header cell
        /// in the same column so the data rows line up with row 0.
        /// </summary>
        private void AddDataCell(IWTable table, int row, int col, string text, HorizontalAlignment alignment, bool isBold = false)
        {
            var para = table[row, col].AddParagraph();
            var textRange = para.AppendText(text);
            textRange.CharacterFormat.FontName = "TimesNewRoman";
            textRange.CharacterFormat.FontSize = 12;
            textRange.CharacterFormat.Bold = isBold;
            para.ParagraphFormat.HorizontalAlignment = alignment;
            table[row, col].Width = table[0, col].Width;
        }

        /// <summary>
        /// Writes all items into one paragraph, each followed by '\n' so they appear on separate
        /// lines with their own bold setting. A null item text becomes just the line break, and the
        /// break after the last item leaves an empty final line.
        /// </summary>
        private void AddFormattedDataCell(IWTable table, int row, int col, List<(string Text, bool IsBold)> textItems, HorizontalAlignment alignment)
        {
            var para = table[row, col].AddParagraph();
            foreach (var item in textItems)
            {
                var textRange = para.AppendText(item.Text + '\n');
                textRange.CharacterFormat.FontName = "TimesNewRoman";
                textRange.CharacterFormat.FontSize = 12;
                textRange.CharacterFormat.Bold = item.IsBold;
            }
            para.ParagraphFormat.HorizontalAlignment = alignment;
            table[row, col].Width = table[0, col].Width;
        }

        /// <summary>
        /// Parses with the current culture and rewrites in format, so "2001-03-05" gives
        /// "05-03-2001". Null, empty or unparsable input returns the literal "Invalid Date", which
        /// callers put into cells as is.
        /// </summary>
        public string FormatDateString(string dateString, string format = "dd-MM-yyyy")
        {
            if (DateTime.TryParse(dateString, out DateTime dateTime))
            {
                return dateTime.ToString(format);
            }
            return "Invalid Date";
        }

        /// <summary>
        /// Accepts only '#' followed by six characters; anything else throws ArgumentException, and
        /// non-hex characters throw FormatException from Convert.ToByte. "#00FF7F" gives a brush of
        /// 0, 255, 127.
        /// </summary>
        public PdfBrush CreateBrushFromHex(string hexColor)
        {
            if (string.IsNullOrEmpty(hexColor) || hexColor.Length != 7 || hexColor[0] != '#')
            {
                throw new ArgumentException("Invalid hex color format. Expected format is #RRGGBB.");
            }

            byte headerColorR = Convert.ToByte(hexColor.Substring(1, 2), 16);
            byte headerColorG = Convert.ToByte(hexColor.Substring(3, 2), 16);
            byte headerColorB = Convert.ToByte(hexColor.Substring(5, 2), 16);

            return new PdfSolidBrush(new PdfColor(headerColorR, headerColorG, headerColorB));
        }

        /// <summary>
        /// Fills TemplateInfoUserCard.xlsx with one reader's details. A missing reader throws
        /// before the template is copied, so in that case no temporary file exists.
        /// </summary>
        public async Task<MemoryStream> GetInfoUserCard(Guid applicationId, string code)
        {
            string templateFile = System.IO.Path.Combine(Constants.ExcelFlowConstants.FolderPath, @"TemplateInfoUserCard.xlsx");
            string virtualFile = System.IO.Path.Combine(Constants.ExcelFlowConstants.FolderPath, $@"Virtual_{Guid.NewGuid()}_TemplateInfoUserCard.xlsx");
            var resPartner = await _resPartnerService.FindByCodeAsync(applicationId, "reader-card", code);
            if (resPartner == null)
            {
                throw new Exception("ResPartnerNotFound");
            }
            ExcelFileHandler? handler = null;
            try
            {
                System.IO.File.Copy(templateFile, virtualFile, true);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();
                BuildUserCardInfo(handler, resPartner);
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
        /// Writes the reader's details into column C from row 1 to row 13 of the template, or
        /// further down when an address is long. Each line is a merged C:E range with a bold label
        /// and a regular value, set by SetCellContent. Long addresses push the following lines down
        /// by the extra rows GetLineCount estimates, and border removal then runs down to the last
        /// row written.
        /// </summary>
        private void BuildUserCardInfo(ExcelFileHandler handler, ResPartnerEntity? resPartners)
        {
            // Estimates the extra rows a text needs: the first row holds 40 characters and each
            // further row 50. Up to 40 gives 0, 41 gives 1, and 95 gives ceil(55 / 50) = 2.
            int GetLineCount(string text)
            {
                int limitFirstColumn = 40;
                int limitColumn = 50;
                if (string.IsNullOrEmpty(text) || text.Length <= limitFirstColumn)
                {
                    return 0;
                }

                return (int)Math.Ceiling((double)(text.Length - limitFirstColumn) / limitColumn);
            }

            IWorksheet worksheet = handler.GetWorksheet(0);
            IStyle center = handler.CreateStyleTableRowCenter();
            IStyle left = handler.CreateStyleTableRowLeft();
            IStyle right = handler.CreateStyleTableRowRight();
            IWorkbook workbook = worksheet.Workbook;
            // thêm giá trị vào ô
            if (resPartners.CreatedOnDate.HasValue)
            {
                DateTime dob = resPartners.CreatedOnDate.Value;
                dob.ToString("dd/MM/yyyy");
            }
            string dateOfBirth = "";
            // The birthday is parsed only when metadata exists and holds a Birthday value;
            // otherwise the birth line stays blank.
            if (resPartners.MetadataContentObjs != null && !string.IsNullOrEmpty(Hepler.ExcelHelper.GetFieldValue(resPartners.MetadataContentObjs, "Birthday")))
            {
                // The stored birthday is ISO UTC with milliseconds, such as "2001-03-05T00:00:00.000Z",
                // or the "yyyy-MM-dd" that the import stores. Otherwise ParseExact throws.
                DateTime dob = DateTime.ParseExact(Hepler.ExcelHelper.GetFieldValue(resPartners.MetadataContentObjs, "Birthday"), new[] { "yyyy-MM-dd'T'HH:mm:ss.fff'Z'", "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
                dateOfBirth = dob.ToString("dd/MM/yyyy");
            }
            // bôi đen và tạo size cho ô
            IFont valueFont = workbook.CreateFont();
            valueFont.Bold = true;
            valueFont.Size = 12d;
            valueFont.FontName = "Times New Roman";

            string dateText = resPartners.CreatedOnDate.HasValue ? resPartners.CreatedOnDate.Value.ToString("dd/MM/yyyy") : "";
            // 13 is the signature row of the short layout; the long layout replaces it with its
            // own signature row.
            int currentRow = 13;
            SetCellContent(worksheet.Range["C1"], "SỐ:", resPartners.Code, 14);
            SetCellContent(worksheet.Range["C3:E3"], "Họ và tên:", resPartners.Name, 12);
            SetCellContent(worksheet.Range["C4:E4"], "Dân tộc:", Hepler.ExcelHelper.GetFieldValue(resPartners.MetadataContentObjs, "Nation"), 12);
            SetCellContent(worksheet.Range["C5:E5"], "Năm sinh:", dateOfBirth, 12);
            SetCellContent(worksheet.Range["C6:E6"], "Giới tính:", Hepler.ExcelHelper.GetFieldValue(resPartners.MetadataContentObjs, "Gender"), 12);
            SetCellContent(worksheet.Range["C7:E7"], "Trình độ văn hóa:", Hepler.ExcelHelper.GetFieldValue(resPartners.MetadataContentObjs, "EducationLevel"), 12);
            int startFillCell = 8;
            // Street2 is shown as the school and Street as the current address.
            int street2ExtraRows = GetLineCount(resPartners.Street2);
            int streetExtraRows = GetLineCount(resPartners.Street);
            // Example: a 95-character school (2 extra rows) and a 30-character address (0 extra)
            // put the school on rows 8 to 10 and the address on 11. The reader-since date then
            // goes on 12, the phone on 13, the pledge line on 14 and the signature on 15.
            if (street2ExtraRows >= 1 || streetExtraRows >= 1)
            {
                int street2 = startFillCell + street2ExtraRows;
                SetCellContent(worksheet.Range["C8:E8"], "Trường:", resPartners.Street2, 12);
                // Columns C and E are merged down over the school's extra rows so the long text
                // has room.
                worksheet.Range[$"C8:C{street2}"].Merge();
                worksheet.Range[$"E8:E{street2}"].Merge();

                int newStartFillCellStreet = street2 + 1;
                SetCellContent(worksheet.Range[$"C{newStartFillCellStreet}:E{newStartFillCellStreet}"], "Chỗ ở hiện tại:", resPartners.Street, 12);
                worksheet.Range[$"C{newStartFillCellStreet}:C{newStartFillCellStreet}"].Merge();
                worksheet.Range[$"E{newStartFillCellStreet}:E{newStartFillCellStreet + streetExtraRows}"].Merge();

                int date = newStartFillCellStreet + streetExtraRows + 1;
                SetCellContent(worksheet.Range[$"C{date}:E{date}"], "Là độc giả thư viện từ ngày:", dateText, 12);

                int phone = date + 1;
                // C{date + 1}:E{phone} is a single row, because phone equals date + 1.
                SetCellContent(worksheet.Range[$"C{date + 1}:E{phone}"], "Số điện thoại:", resPartners.PhoneNumber, 12);
                worksheet.Range[$"C{phone + 1}:E{phone + 1}"].Merge();
                worksheet.Range[$"C{phone + 1}:E{phone + 1}"].Text = "Đã đọc và cam đoan theo đúng nội quy thư viện.";
                worksheet.Range[$"C{phone + 1}:E{phone + 1}"].CellStyle.Font.FontName = "Times New Roman";
                worksheet.Range[$"C{phone + 1}:E{phone + 1}"].CellStyle.Font.Size = 12;
                worksheet.Range[$"C{phone + 1}:E{phone + 1}"].CellStyle.Font.Italic = false;
                worksheet.Range[$"C{phone + 1}:E{phone + 1}"].HorizontalAlignment = ExcelHAlign.HAlignCenter;
                int signature = phone + 2;
                worksheet.Range[$"C{signature}:E{signature}"].Merge();
                // Fifteen non-breaking spaces follow the text, so the right-aligned label sits
                // that far in from the cell's right edge.
                worksheet.Range[$"C{signature}:E{signature}"].Text = "(Ký tên)" + new string('\u00A0', 15); 
                worksheet.Range[$"C{signature}:E{signature}"].CellStyle.Font.FontName = "Times New Roman";
                worksheet.Range[$"C{signature}:E{signature}"].CellStyle.Font.Size = 12;
                worksheet.Range[$"C{signature}:E{signature}"].CellStyle.Font.Italic = true;
                worksheet.Range[$"C{signature}:E{signature}"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignRight;
                currentRow = signature;

            }
            else
            {
                // Short layout: every line has a fixed row from 8 to 13.
                SetCellContent(worksheet.Range["C8:E8"], "Trường:", resPartners.Street2, 12);
                SetCellContent(worksheet.Range["C9:E9"], "Chỗ ở hiện tại:", resPartners.Street, 12);
                SetCellContent(worksheet.Range["C10:E10"], "Là độc giả thư viện từ ngày:", dateText, 12);
                SetCellContent(worksheet.Range["C11:E11"], "Số điện thoại:", resPartners.PhoneNumber, 12);
                worksheet.Range["C12:E12"].Merge();
                worksheet.Range["C12:E12"].Text = "Đã đọc và cam đoan theo đúng nội quy thư viện.";
                worksheet.Range["C12:E12"].CellStyle.Font.FontName = "Times New Roman";
                worksheet.Range["C12:E12"].CellStyle.Font.Size = 12;
                worksheet.Range["C12:E12"].CellStyle.Font.Italic = false;
                worksheet.Range["C12:E12"].HorizontalAlignment = ExcelHAlign.HAlignCenter;
                worksheet.Range["C13:E13"].Merge();

                worksheet.Range["C13:E13"].Text = "(Ký tên)" + new string('\u00A0', 15); 
                worksheet.Range["C13:E13"].CellStyle.Font.FontName = "Times New Roman";
                worksheet.Range["C13:E13"].CellStyle.Font.Size = 12;
                worksheet.Range["C13:E13"].CellStyle.Font.Italic = true;
                worksheet.Range["C13:E13"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignRight;

            }

            // Clears C1's top, bottom and left borders, then the outline of each C:E row from row
            // 3 to currentRow.
            worksheet.Range["C1"].Borders[ExcelBordersIndex.EdgeTop].LineStyle = ExcelLineStyle.None;
            worksheet.Range["C1"].Borders[ExcelBordersIndex.EdgeBottom].LineStyle = ExcelLineStyle.None;
            worksheet.Range["C1"].Borders[ExcelBordersIndex.EdgeLeft].LineStyle = ExcelLineStyle.None;
            for (int i = 3; i <= currentRow; i++)
            {
                worksheet.Range[$"C{i}:E{i}"].BorderAround(ExcelLineStyle.None);
            }

            // Merges the range, writes "label content", gives all of it the regular font and then
            // bolds the label's characters. SetFont takes inclusive positions, so label "SỐ:" of
            // length 3 bolds characters 0 to 2. A null content leaves "label " with a trailing
            // space.
            void SetCellContent(IRange range, string label, string content, int fontSize = 12)
            {
                IFont regularFont = workbook.CreateFont();
                regularFont.Size = fontSize;
                regularFont.FontName = "Times New Roman";
                range.Merge();
                range.Text = $"{label} {content}";
                IRichTextString richText = range.RichText;
                richText.SetFont(0, range.Text.Length - 1, regularFont);
                IFont boldFont = workbook.CreateFont();
                boldFont.Size = fontSize;
                boldFont.Bold = true;
                boldFont.FontName = "Times New Roman";
                richText.SetFont(0, label.Length - 1, boldFont);

                range.CellStyle = left;
            }
        }
        /// <summary>
        /// When both bounds are given, the generated codes replace queryModel.Codes before the
        /// query; otherwise the query runs with whatever Codes the model already holds. Only the
        /// page set in queryModel is returned.
        /// </summary>
        public async Task<Pagination<ResPartnerEntity>> GetManyReaderCardsByCodes(Guid applicationId, ResPartnerQueryModel queryModel, int? startCode, int? endCode)
        {
            List<string> codes = new List<string>();
            if (startCode != null && endCode != null)
            {
                codes = await GenarateCodes(startCode.Value, endCode.Value);
                queryModel.Codes = new List<string>();
                queryModel.Codes.AddRange(codes);
            }
            Pagination<ResPartnerEntity> resPartners = await _resPartnerService.GetAllAsync(applicationId, queryModel);
            return resPartners;
        }

        /// <summary>
        /// Turns an inclusive range into six-digit zero-padded codes: 42 to 45 gives "000042" to
        /// "000045". Negative bounds, a start above the end or a span over 1000 throw
        /// ArgumentException, so at most 1001 codes come back. Numbers of seven or more digits keep
        /// all their digits, since PadLeft never truncates.
        /// </summary>
        private async Task<List<string>> GenarateCodes(int StartCode, int EndCode)
        {
            if (StartCode < 0 || EndCode < 0)
            {
                throw new ArgumentException("StartCode và EndCode phải lớn hơn hoặc bằng 0.");
            }

            if (StartCode > EndCode)
            {
                throw new ArgumentException("StartCode không được lớn hơn EndCode.");
            }

            if ((EndCode - StartCode) > 1000)
            {
                throw new ArgumentException("Vui lòng lọc dưới 1000 thẻ!");
            }

            var codes = Enumerable.Range(StartCode, EndCode - StartCode + 1)
                             .Select(num => num.ToString().PadLeft(6, '0')).ToList();
            return await Task.FromResult(codes);
        }
    }
}
