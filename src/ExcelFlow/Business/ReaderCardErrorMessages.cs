/*
 * Collects English error texts as string constants. One reports a null SysParamService. Seven name
 * the galrevan- prefixed key whose header, title or body setting was not found. The remaining five
 * report a missing template colour, a background colour or a card position.
 */
namespace GALREVAN.SLibrary.ExcelFlow.Business;

public static class ReaderCardErrorMessages
{
    public const string SysParamServiceNull = "SysParamService is null";
    public const string HeaderNameNotFound = "Header name not found for galrevan-nameLibrary";
    public const string HeaderColorNotFound = "Header color not found for galrevan-colorHeaderCard";
    public const string HeaderTextColorNotFound = "Header text color not found for galrevan-headerTextColorCard";
    public const string TitleNameNotFound = "Title name not found for galrevan-nameCard";
    public const string TitleTextColorNotFound = "Title text color not found for galrevan-titleTextColorCard";
    public const string BodyColorNotFound = "Body color not found for galrevan-colorBodyCard";
    public const string BodyTextColorNotFound = "Body text color not found for galrevan-bodyTextColorCard";
    /// <summary>
    /// This message and the four after it end with a trailing space, so any text appended directly
    /// to them stays separated.
    /// </summary>
    public const string HeaderColorTemplateNotFound = "Header color not found for template ";
    public const string TitleTextColorTemplateNotFound = "Title text color not found for template ";
    public const string BackgroundColorCardBarcodeNotFound = "Background color not found ";
    /// <summary>
    /// This constant and the next start with a lower-case letter, unlike the others, so references
    /// must match that casing.
    /// </summary>
    public const string positionCardYNotFound = "Position card Y not found ";
    public const string positionCardXNotFound = "Position card X not found ";
}
