/*
 * Query payload that identifies one item by its Guid Id.
 */
using System;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Model
{
    public class ExportFolderQueryModel
    {
        public Guid Id { get; set; }
    }
}
