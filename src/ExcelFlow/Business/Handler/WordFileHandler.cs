using Microsoft.AspNetCore.Http;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;

namespace GALREVAN.Framework.BackgroundProcesses.ImportExport;

/// <summary>
/// Handler dùng để xử lí file word
/// </summary>
public class WordFileHandler : IDisposable
{
    private WordDocument WordDocument { get; set; }
    private FileStream FileStream { get; set; }

    /// <summary>
    /// Copies the upload into a new file at path; the document stays empty until
    /// DefaultConfigureWord loads it.
    /// </summary>
    public WordFileHandler(string path, IFormFile source)
    {
        FileStream = new FileStream(path, FileMode.Create);
        WordDocument = new WordDocument();
        source.CopyTo(FileStream);
    }

    public WordFileHandler(string fileVirtualPath, FileMode fileMode)
    {
        FileStream = new FileStream(fileVirtualPath, fileMode);
        WordDocument = new WordDocument();
    }
    /// <summary>
    /// Lưu tài liệu vào bộ nhớ
    /// </summary>
    /// <returns></returns>
    public MemoryStream SaveMemoryStream()
    {
        var stream = new MemoryStream();
        WordDocument.Save(stream, FormatType.Docx); // lưu lại file dưới định dạng docx
        stream.Position = 0;
        return stream;
    }
    /// <summary>
    ///  Hàm này sử dụng khi tạo các tài liệu định dạng Docx và lưu vào file stream
    /// </summary>
    public void SaveFileStream()
    {
        WordDocument.Save(FileStream, FormatType.Docx);
    }
    /// <summary>
    /// Hàm khởi tạo default , khi đọc file docx phải sử dụng hàm này .
    /// </summary>
    public void DefaultConfigureWord()
    {
        // Rewind is needed after the copy in the constructor left the position at the end,
        // otherwise the document would read nothing.
        FileStream.Position = 0;
        WordDocument = new WordDocument(FileStream, FormatType.Docx); // mở tài liệu docx
    }
    /// <summary>
    /// Lấy tài liệu 
    /// </summary>
    /// <returns></returns>
    /// <exception cref="InvalidOperationException"></exception>
    public WordDocument GetDocument()
    {
        if (WordDocument == null)
        {
            throw new InvalidOperationException("");
        }
        return WordDocument;
    }

    /// <summary>
    /// Disposes the document before the stream it may read from.
    /// </summary>
    public void Dispose()
    {
        WordDocument?.Dispose();
        FileStream?.Dispose();
    }

    /// <summary>
    /// Same rules as ExcelHelper.GetPathByFile: rejects empty uploads and names that resolve
    /// outside the Import folder.
    /// </summary>
    public static string GetPathByFile(IFormFile source)
    {
        var folderUrl = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Import");
        if (!Directory.Exists(folderUrl))
        {
            Directory.CreateDirectory(folderUrl);
        }
        if (source == null || source.Length <= 0)
        {
            throw new FileLoadException("File Upload Error");
        }
        var fileName = Path.GetFileName(source.FileName);
        var fullPath = Path.GetFullPath(Path.Combine(folderUrl, fileName ?? string.Empty));
        if (string.IsNullOrEmpty(fileName)
            || !string.Equals(Path.GetDirectoryName(fullPath), Path.GetFullPath(folderUrl), StringComparison.Ordinal))
        {
            throw new FileLoadException("File Upload Error");
        }
        return Path.Combine(folderUrl, fileName);
    }
}
