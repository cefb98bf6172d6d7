/*
 * Holds Vietnamese message texts as compile-time string constants, one per failed check.
 */
namespace GALREVAN.SLibrary.ExcelFlow.Business.Constants;

/// <summary>
/// Because these are const fields, other assemblies compile the text into their own code, so
/// changing a message means rebuilding them.
/// </summary>
public static class ValidateInfo
{
    /// <summary>
    /// Every message except NotFound ends with " !!".
    /// </summary>
    public const string InvalidHeaderFormat = "Sai định dạng tiêu đề !!";
    
    public const string RequiredCode = "Số thẻ không được bỏ trống !!";
    public const string DuplicateNodeCode = "Mã biểu ghi đã tồn tại !!";
    public const string DuplicateCode = "Số thẻ đã tồn tại !!";
    public const string StatusNotFound = "Không tìm thấy trạng thái này !!";
    public const string CardTypeNotFound = "Không tìm thấy loại thẻ này !!";
    public const string InvalidDateTimeFormat = "Hãy đưa về định dạng văn bản kiểu dd/MM/yyyy !!";
    public const string ReaderNameNotFound = "Không tìm thấy tên bạn đọc !!";
    public const string NotEmpty = "Không để trống !!";
    public const string NotFound = "Không tìm thấy";
}
