namespace GALREVAN.SLibrary.ExcelFlow.Business.Constants;

/// <summary>
/// Paths shared by the exports.
/// </summary>
public static class ExcelFlowConstants
{
    /// <summary>
    /// Folder of the export templates and their working copies: ExportFile under the application
    /// base directory.
    /// </summary>
    public static readonly string FolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile");
}
