/*
 * Request payload that carries one uploaded file as an IFormFile.
 */
using Microsoft.AspNetCore.Http;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Model
{
    public class FileNetRecordRequestModel
    {
        public IFormFile File { get; set; }
    }
}
