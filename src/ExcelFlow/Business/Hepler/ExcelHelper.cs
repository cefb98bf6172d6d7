/*
 * Static helpers for spreadsheet import and export. They resolve and check upload paths and save
 * uploaded zip files. They map status, gender and order-status values to display labels and, for
 * card status, back again. They turn HTML into plain text, parse date strings, and build MetaField
 * records from category, node and user entities. They also mark wrong header cells in a sheet and
 * load an Excel template into memory. The class has no fields, so every method works only from its
 * arguments, the file system and the clock, and the methods can be called in any order.
 */
using Microsoft.AspNetCore.Http;
using GALREVAN.BaseService.Entities;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Identity.DB.Entities;
using GALREVAN.OrderService.Entities.Enums;
using Syncfusion.XlsIO;
using System.Text;
using System.Text.Json;
using GALREVAN.SLibrary.ExcelFlow.Business.Constants;
using HtmlAgilityPack;
using Syncfusion.Pdf;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Hepler
{
    public static class ExcelHelper
    {
        /// <summary>
        /// Returns the path under the application's Import folder where an upload would be stored;
        /// nothing is written here. It throws FileLoadException for a null or zero-length upload,
        /// an empty file name, or a name that resolves outside the folder. It applies the same
        /// checks as WordFileHandler.GetPathByFile.
        /// </summary>
        public static string GetPathByFile(IFormFile source)
        {
            // The folder is created before the upload is checked, so a rejected upload still
            // leaves the Import folder in place.
            var folderUrl = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Import");
            if (!Directory.Exists(folderUrl))
            {
                Directory.CreateDirectory(folderUrl);
            }
            if (source == null || source.Length <= 0)
            {
                throw new FileLoadException("File Upload Error");
            }
            // GetFileName keeps only the last path segment, so "sub/report.xlsx" becomes
            // "report.xlsx". The full-path comparison then rejects any name that still resolves to
            // another directory. The comparison is ordinal, so it is case-sensitive.
            var fileName = Path.GetFileName(source.FileName);
            var fullPath = Path.GetFullPath(Path.Combine(folderUrl, fileName ?? string.Empty));
            if (string.IsNullOrEmpty(fileName)
                || !string.Equals(Path.GetDirectoryName(fullPath), Path.GetFullPath(folderUrl), StringComparison.Ordinal))
            {
                throw new FileLoadException("File Upload Error");
            }
            return Path.Combine(folderUrl, fileName);
        }

        /// <summary>
        /// This is the inverse of GetValueStatus for the same three codes; any other code,
        /// including null, gives an empty string.
        /// </summary>
        public static string GetStatus(string value)
        {
            switch (value)
            {
                case "32":
                    return "Kích hoạt";

                case "27":
                    return "Hủy thẻ";

                case "23":
                    return "Hết hạn";

                default: return "";
            }
        }

        public static string GetValueStatus(string value)
        {
            // Trimming and lower-casing let input such as "  Hủy Thẻ " match; ToLower uses the
            // current culture.
            switch (value.Trim().ToLower())
            {
                case "kích hoạt":
                    return "32";

                case "hủy thẻ":
                    return "27";

                case "hết hạn":
                    return "23";

                default: return "";
            }
        }

        /// <summary>
        /// Null, and any value other than 0, 1 or 2, gives an empty string rather than an error.
        /// </summary>
        public static string GetGender(int? value)
        {
            if (!value.HasValue)
            {
                return string.Empty;
            }
            if (value == 1)
                return "Nam";
            if (value == 0)
                return "Nữ";
            if (value == 2)
                return "Khác";
            return string.Empty;
        }

        /// <summary>
        /// Walks every node in document order and appends the decoded, trimmed text of each leaf
        /// with no separator, so "&lt;b&gt;a&lt;/b&gt;&lt;i&gt;b&lt;/i&gt;" becomes "ab". Nodes
        /// that have children add no text of their own.
        /// </summary>
        static public string ConvertHtmlToPlainText(string html)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(html);

            StringBuilder output = new StringBuilder();
            // A newline is written at the end of each of these elements; other tags, such as span,
            // join their text directly.
            List<string> lineBreakTags = new() { "p", "wbr", "br", "div" };
            foreach (var node in doc.DocumentNode.DescendantsAndSelf())
            {
                if (!node.HasChildNodes)
                {
                    string text = HtmlEntity.DeEntitize(node.InnerText).Trim();
                    if (!string.IsNullOrEmpty(text))
                    {
                        output.Append(text);
                    }
                }
                // An element with no children, such as <br>, gets its newline at once, since it
                // has no last leaf to trigger the walk below.
                if (lineBreakTags.Contains(node.Name) && !node.HasChildNodes)
                {
                    output.Append("\n");
                }
                // A block with content gets its newline after its last leaf, found by walking up
                // while each node is its parent's last child.
                for (var last = node; !node.HasChildNodes && last.ParentNode != null && last.ParentNode.LastChild == last; last = last.ParentNode)
                {
                    // For "<div><p>x</p></div>", the leaf "x" is the last child of p and p is the
                    // last child of div, so two newlines follow: "x\n\n".
                    if (lineBreakTags.Contains(last.ParentNode.Name))
                    {
                        output.Append("\n");
                    }
                }
            }
            return output.ToString();
        }

        /// <summary>
        /// Returns the display text of the first field whose FieldName matches exactly
        /// (case-sensitive). A null list or no match gives an empty string; a match returns the
        /// stored text unchanged.
        /// </summary>
        public static string GetFieldValueTexts(this List<MetaField> metadataFields, string fieldName)
        {
            if (metadataFields is null)
            {
                return string.Empty;
            }
            var dataResult = metadataFields.FirstOrDefault(x => x.FieldName == fieldName);
            if (dataResult is not null)
            {
                return dataResult.FieldValueTexts;
            }
            return string.Empty;
        }

        /// <summary>
        /// Same lookup as GetFieldValueTexts, but it returns the stored raw value instead of the
        /// display text.
        /// </summary>
        public static string GetFieldValue(this List<MetaField> metadataFields, string fieldName)
        {
            if (metadataFields is null)
            {
                return string.Empty;
            }
            var dataResult = metadataFields.FirstOrDefault(x => x.FieldName == fieldName);
            if (dataResult is not null)
            {
                return dataResult.FieldValues;
            }
            return string.Empty;
        }

        /// <summary>
        /// Accepts day-first or year-first dates with dashes or slashes. Null, empty or unparsed
        /// input gives null instead of throwing.
        /// </summary>
        public static DateTime? ConvertStringToDate(string dateString)
        {
            if (string.IsNullOrEmpty(dateString))
            {
                return null;
            }
            string[] formats = new string[] { "dd-MM-yyyy", "yyyy-MM-dd" };
            // Both patterns need two-digit day and month, so "5-3-2020" fails here. A null
            // provider means the current culture.
            if (DateTime.TryParseExact(dateString, formats,
                                       null, System.Globalization.DateTimeStyles.None,
                                       out var parsedDate1))
            {
                return parsedDate1;
            }

            // Splitting on slashes and reversing the parts turns dd/MM/yyyy into yyyy-MM-dd and
            // yyyy/MM/dd into dd-MM-yyyy, so both then match one of the patterns above.
            if (DateTime.TryParseExact(string.Join('-', dateString.Split('/').Reverse()), formats,
                                       null, System.Globalization.DateTimeStyles.None,
                                       out var parsedDate2))
            {
                return parsedDate2;
            }
            return null;
        }

        /// <summary>
        /// The result is the local-clock tick count followed by the first eight hex characters of a
        /// new GUID, so two calls in the same tick still differ.
        /// </summary>
        public static string CreateSuffixFileName()
        {
            var idFile = Guid.NewGuid().ToString().Substring(0, 8);
            var ticks = DateTime.Now.Ticks;
            // generate key
            return $"{ticks}{idFile}";
        }

        /// <summary>
        /// Only an Id, the fixed field name and the raw value are set; no display text or selection
        /// list is filled.
        /// </summary>
        public static MetaField BuildMetadataStatus(string value)
        {
            return new MetaField()
            {
                Id = Guid.NewGuid(),
                FieldName = "CardStatus",
                FieldValues = value
            };
        }
        public static MetaField BuildMetadataCreatedOnDate(string value)
        {
            return new MetaField()
            {
                Id = Guid.NewGuid(),
                FieldName = "CreatedOnDate",
                FieldValues = value
            };
        }

        /// <summary>
        /// Stores the entity Id as the value and its Name as the text, and mirrors both in a single
        /// selection entry with the entity Code.
        /// </summary>
        public static MetaField BuildMetadataDepartmentGroup(BaseCategoryEntity entity)
        {
            return new MetaField()
            {
                Id = Guid.NewGuid(),
                FieldSelectionValues = new List<MetaKeyValue>()
                {
                    new MetaKeyValue()
                    {
                        Key = entity.Name,
                        Code = entity.Code,
                        Value = entity.Id.ToString(),
                    }
                },
                FieldName = "DepartmentGroup",
                FieldValues = entity.Id.ToString(),
                FieldValueTexts = entity.Name
            };
        }

        /// <summary>
        /// Gives the same shape as the IdmUser overload below; here every part comes from the
        /// category entity.
        /// </summary>
        public static MetaField BuildMetadataGroupType(this BaseCategoryEntity categoryEntity)
        {
            var fieldValue = new List<MetaKeyValue>()
            {
                new()
                {
                    Code = categoryEntity.Code,
                    Key = categoryEntity.Name,
                    Order = 0,
                    Value = categoryEntity.Id.ToString()
                }
            };
            return new MetaField()
            {
                Id = Guid.NewGuid(),
                FieldName = "GroupType",
                FieldValues = categoryEntity.Id.ToString(),
                FieldValueTexts = categoryEntity.Name,
                FieldSelectionValues = fieldValue,
            };
        }

        /// <summary>
        /// Here the selection Code comes from the user's GroupType and the text from GroupName,
        /// while the value is the user's own Id, not a group Id.
        /// </summary>
        public static MetaField BuildMetadataGroupType(this IdmUser user)
        {
            var fieldValue = new List<MetaKeyValue>()
            {
                new()
                {
                    Code = user.GroupType,
                    Key = user.GroupName,
                    Order = 0,
                    Value = user.Id.ToString()
                }
            };
            return new MetaField()
            {
                Id = Guid.NewGuid(),
                FieldName = "GroupType",
                FieldValues = user.Id.ToString(),
                FieldValueTexts = user.GroupName,
                FieldSelectionValues = fieldValue,
            };
        }

        public static MetaField BuildMetadataReaderCardType(this BaseCategoryEntity baseCategory)
        {
            var fieldValue = new List<MetaKeyValue>()
            {
                new()
                {
                    Code = baseCategory.Code,
                    Key = baseCategory.Name,
                    Order = 0,
                    Value = baseCategory.Id.ToString()
                }
            };
            return new MetaField()
            {
                Id = Guid.NewGuid(),
                FieldName = "ReaderCardTypeId",
                FieldValueTexts = baseCategory.Name,
                FieldValues = baseCategory.Id.ToString(),
                FieldSelectionValues = fieldValue,
            };
        }

        /// <summary>
        /// Unlike the BuildMetadata* methods, this one and the next leave Id at its default, so the
        /// caller must set it when a new Id is needed.
        /// </summary>
        public static MetaField BuildMetaFieldByBaseCategory(this BaseCategoryEntity categoryEntity, string fieldName)
        {
            return new MetaField()
            {
                FieldName = fieldName,
                FieldValueTexts = categoryEntity.Name,
                FieldValues = categoryEntity.Id.ToString(),
                FieldSelectionValues = new()
                {
                     new()
                     {
                         Code = categoryEntity.Code,
                         Key = categoryEntity.Name,
                         Order = 0,
                         Value = categoryEntity.Id.ToString()
                     }
                }
            };
        }

        public static MetaField BuildMetaFieldByNodeEntity(this NodeEntity nodeEntity, string fieldName)
        {
            return new MetaField()
            {
                FieldName = fieldName,
                FieldValueTexts = nodeEntity.Name,
                FieldValues = nodeEntity.Id.ToString(),
                FieldSelectionValues = new()
                {
                     new()
                     {
                         Code = nodeEntity.Code,
                         Key = nodeEntity.Name,
                         Order = 0,
                         Value = nodeEntity.Id.ToString()
                     }
                }
            };
        }

        /// <summary>
        /// The value and text are JSON arrays with one element. For a node named A, FieldValueTexts
        /// becomes ["A"], which suits multi-value fields.
        /// </summary>
        public static MetaField BuildListFieldValueByNodeEntity(this NodeEntity nodeEntity, string fieldName)
        {
            return new MetaField()
            {
                FieldName = fieldName,
                FieldValueTexts = JsonSerializer.Serialize(new List<string>() { nodeEntity.Name }),
                FieldValues = JsonSerializer.Serialize(new List<string>() { nodeEntity.Id.ToString() }),
                FieldSelectionValues = new()
                {
                     new()
                     {
                         Code = nodeEntity.Code,
                         Key = nodeEntity.Name,
                         Order = 0,
                         Value = nodeEntity.Id.ToString()
                     }
                },
                Id = Guid.NewGuid()
            };
        }
        /// <summary>
        /// Compares row startLine, columns 1 to originalHeaders.Count, with the expected headers;
        /// sheet columns start at 1, hence the j - 1 index. Mismatches are only marked with a cell
        /// comment. Nothing is returned or thrown, and extra columns to the right are not checked.
        /// </summary>
        public static void ValidateHeader(IRange range, int startLine, List<string> originalHeaders)
        {
            for (var j = 1; j <= originalHeaders.Count; j++)
            {
                if (range[startLine, j].Text != originalHeaders[j - 1])
                {
                    range[startLine, j].AddCommentIfNotNull().Text = "Sai định dạng tiêu đề !!: " + originalHeaders[j - 1];
                }
            }
        }

        /// <summary>
        /// Returns the name of the first entity with this Id, or an empty string when none matches.
        /// </summary>
        public static string FindName(this List<BaseCategoryEntity> baseCategories, Guid id)
        {
            var result = baseCategories.FirstOrDefault(x => x.Id == id);
            if (result == null)
                return string.Empty;
            return result.Name;
        }

        public static string FindName(this List<NodeEntity> nodeEntities, Guid id)
        {
            var result = nodeEntities.FirstOrDefault(x => x.Id == id);
            if (result == null)
                return string.Empty;
            return result.Name;
        }

        /// <summary>
        /// Joins the non-empty values with " | " and skips null and empty entries. For example,
        /// ["a", "", "b"] gives "a | b", and an empty list gives "".
        /// </summary>
        public static string AppendString(List<string> values)
        {
            string result = string.Empty;
            var count = 0;
            for (var i = 0; i < values.Count; i++)
            {
                if (!string.IsNullOrEmpty(values[i]))
                {
                    if (count == 0)
                    {
                        result = result + values[i];
                    }
                    else if (count > 0)
                    {
                        result = result + " | " + values[i];
                    }
                    count++;
                }
            }
            return result;
        }

        /// <summary>
        /// Like the overload above, but both Id and Type must match exactly.
        /// </summary>
        public static string FindName(this List<BaseCategoryEntity> baseCategories, Guid id, string type)
        {
            var result = baseCategories.FirstOrDefault(x => x.Id == id && x.Type == type);
            if (result == null)
                return string.Empty;
            return result.Name;
        }

        /// <summary>
        /// This mapping is separate from ConvertOrderStatusString, which gives different labels for
        /// some of the same values; changing one does not change the other. Unlisted values give an
        /// empty string.
        /// </summary>
        public static string ConvertOrderStatusEnumToString(this OrderStatusEnum statusEnum)
        {
            switch (statusEnum)
            {
                case OrderStatusEnum.New:
                    return "Khởi tạo";

                case OrderStatusEnum.WaitingBpmApprove:
                    return "Chờ duyệt";

                case OrderStatusEnum.NotReturned:
                    return "Chờ lấy";

                case OrderStatusEnum.Returning:
                    return "Chưa trả đủ";

                case OrderStatusEnum.WaitConfirm:
                    return "Chưa trả";

                case OrderStatusEnum.OverDueReturn:
                    return "Quá hạn";

                case OrderStatusEnum.Completed:
                    return "Đã trả";

                case OrderStatusEnum.Cancelled:
                    return "Đã hủy";
                    
                case OrderStatusEnum.OverdueTime:
                    return "Trả quá hạn";

                default: return string.Empty;
            }
        }

        /// <summary>
        /// The check ignores case, so "X.JPG" passes. A name with no extension gives an empty
        /// extension and returns false.
        /// </summary>
        public static bool IsImageFile(string fileName)
        {
            string fileExtension = Path.GetExtension(fileName);
            return fileExtension.Equals(".png", StringComparison.OrdinalIgnoreCase)
                || fileExtension.Equals(".jpeg", StringComparison.OrdinalIgnoreCase)
                || fileExtension.Equals(".jpg", StringComparison.OrdinalIgnoreCase);
        }

        public static async Task<string> CreateFileZip(IFormFile file)
        {
            // The extension check is case-sensitive, so "a.ZIP" is rejected with
            // ArgumentException.
            if (file == null || file.Length <= 0 || Path.GetExtension(file.FileName) != ".zip")
            {
                throw new ArgumentException("File upload error");
            }

            var folderUrl = Path.Combine(ExcelFlowConstants.FolderPath, "FileZip");
            if (!Directory.Exists(folderUrl))
            {
                Directory.CreateDirectory(folderUrl);
            }

            // The client's file name is dropped and a new GUID is used, so uploads with the same
            // name never overwrite each other.
            var fullPath = Path.Combine(folderUrl, Guid.NewGuid() + Path.GetExtension(file.FileName));
            using (var fileStream = new FileStream(fullPath, FileMode.Create))
            {
                // The file stream is disposed before the path is returned, so the file is complete
                // and closed when the caller opens it.
                await file.CopyToAsync(fileStream);
            }
            return fullPath;
        }

        #region Print reader card

        /// <summary>
        /// Opens the template file in the given folder, loads it, and returns its contents as a
        /// memory stream.
        /// </summary>
        public static async Task<MemoryStream> GetFileTemplate(string foderPatch, string templateExcel)
        {
            ExcelFileHandler excelHandle = null;
            try
            {
                var excelPath = Path.Combine(foderPatch, templateExcel);
                excelHandle = new ExcelFileHandler(excelPath, FileMode.Open);
                excelHandle.DefaultConfigureExcel();
                // The stream is produced before the finally block disposes the handler.
                // Task.FromResult only wraps the result, and the work runs synchronously.
                return await Task.FromResult(excelHandle.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Every failure, including a missing file, comes back as an ArgumentException that
                // keeps the original message and inner exception.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                excelHandle?.Dispose();
            }
        }


        #endregion

        /// <summary>
        /// Values without a case here give an empty string.
        /// </summary>
        public static string ConvertOrderStatusString(OrderStatusEnum orderstatus)
        {
            string strStatus;
            switch (orderstatus)
            {
                case OrderStatusEnum.New: strStatus = "Chờ duyệt"; break;
                case OrderStatusEnum.Completed: strStatus = "Hoàn thành"; break;
                case OrderStatusEnum.Returned: strStatus = "Đang mượn"; break;
                case OrderStatusEnum.IssueRoute: strStatus = "Đã duyệt"; break;
                case OrderStatusEnum.Cancelled: strStatus = "Đã hủy"; break;
                case OrderStatusEnum.Refused: strStatus = "Từ chối"; break;
                case OrderStatusEnum.OverdueTime: strStatus = "Quá hạn"; break;
                default: strStatus = ""; break;
            }
            return strStatus;
        }
    }
}
