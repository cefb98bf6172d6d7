/*
 * Requests each blank Excel template route and opens the download with ClosedXML. It checks that
 * the first sheet's used cells, by address and text, equal those of the template file copied under
 * ExportFile next to the test assembly. It also checks that the last sheet's A1 mentions
 * "unlicensed".
 */
using ClosedXML.Excel;

namespace SLibrary.Tests;

public class TemplateDownloadTests : IClassFixture<SLibraryFactory>
{
    private readonly SLibraryFactory _factory;

    public TemplateDownloadTests(SLibraryFactory factory)
    {
        _factory = factory;
    }

    [Theory]
    [InlineData("BorrowStatusService/GetFileTemplate", "TemplateBorrowStatus.xlsx")]
    [InlineData("DocumentAuthorService/GetFileTemplate", "TemplateDocumentAuthor.xlsx")]
    [InlineData("DocumentCategoryService/GetFileTemplate", "TemplateDocumentCategory.xlsx")]
    [InlineData("ExportWarehouseService/GetFileTemplate", "TemplateImportStock.xlsx")]
    [InlineData("MostBorrowedService/GetFileTemplate", "TemplateMostBorrowedService.xlsx")]
    [InlineData("ExportStockService/GetFileTemplate", "TemplateImportExportStock.xlsx")]
    [InlineData("ReaderCardService/GetFileTemplate", "TemplateUserCardReaderImport.xlsx")]
    [InlineData("CategoryManagementService/GetTemplateFile", "TemplateCategoryManagementExcel.xlsx")]
    public async Task BlankTemplateDownloadsWithItsHeaderRowsAndTheUnlicensedNote(string route, string template)
    {
        // The route is built the same way as in the statistics tests: the application id, then the
        // service path.
        var response = await _factory.CreateClient().GetAsync($"/api/{_factory.ApplicationId}/{route}");

        response.EnsureSuccessStatusCode();
        using var downloaded = new XLWorkbook(await response.Content.ReadAsStreamAsync());
        // The expected workbook is read from the build output directory, so the template must be
        // copied there with the test assembly.
        using var expected = new XLWorkbook(Path.Combine(AppContext.BaseDirectory, "ExportFile", template));
        // Every used cell is reduced to an (address, text) pair, so both placement and wording of
        // the headers are compared.
        var headers = expected.Worksheet(1).CellsUsed().Select(x => (x.Address.ToString(), x.GetString())).ToList();
        // Guards against an empty template, which would make the equality below pass trivially.
        Assert.NotEmpty(headers);
        // The lists must match in order and count, so any extra or missing cell on the downloaded
        // first sheet fails the test.
        Assert.Equal(headers, downloaded.Worksheet(1).CellsUsed().Select(x => (x.Address.ToString(), x.GetString())).ToList());
        // Only A1 of the last worksheet is checked, case-insensitively, for the note.
        Assert.Contains("unlicensed", downloaded.Worksheets.Last().Cell("A1").GetString(), StringComparison.OrdinalIgnoreCase);
    }
}
