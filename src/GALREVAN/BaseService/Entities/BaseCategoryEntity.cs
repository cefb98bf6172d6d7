using System;

namespace GALREVAN.BaseService.Entities
{
    /// <summary>
    /// An entry of a category list (archive types, organisations, reader-card types, ...), table
    /// BaseCategories; Type names the list and Code is the entry's alias.
    /// </summary>
    public class BaseCategoryEntity
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Type { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public int? Order { get; set; }
        public byte Status { get; set; }
    }
}
