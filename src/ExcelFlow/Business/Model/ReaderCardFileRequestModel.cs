/*
 * Pairs an uploaded file with a type string.
 */
using Microsoft.AspNetCore.Http;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Model;

public class ReaderCardFileRequestModel
{
    public string Type { get; set; }

    public IFormFile File { get; set; }
}
