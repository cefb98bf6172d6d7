/*
 * Query payload that identifies one order by its Guid Id.
 */
using System;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Model
{
    public class OrderQueryModel
    {
        public Guid Id { get; set; } 

    }
}
