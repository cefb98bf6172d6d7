/*
 * Extends the inherited file search query with a list of string ids to import.
 */
using GALREVAN.FileManagementService.Models;
using System.Collections.Generic;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Model
{
    public class NodeImportFilePhichModel : FileSearchQueryModel
    {
        public List<string> ListIds { get; set; }
    }
}
