/*
 * A stored node with its identity, its place in the tree through ParentId, display fields, status,
 * folder-or-file kind and metadata lists.
 */
using GALREVAN.FileManagementService.Entities.Enums;
using GALREVAN.Framework.Entities.Enums;
using GALREVAN.Framework.Entities.Metadata;
using System;
using System.Collections.Generic;

namespace GALREVAN.FileManagementService.Entities
{
    /// <summary>
    /// A node (catalogue record, copy, collection, folder, file, ...), table Nodes; Type names its kind.
    /// </summary>
    public class NodeEntity
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Overwritten by NodeService.SaveAsync with the application the node is saved under.
        /// </summary>
        public Guid ApplicationId { get; set; }
        public Guid? ParentId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public string MetaContentType { get; set; }
        public bool IsPublish { get; set; }
        public bool IsSearchable { get; set; }
        /// <summary>
        /// Filled with the current local time on save when null; NodeQueries orders and
        /// date-filters by it.
        /// </summary>
        public DateTime? CreatedOnDate { get; set; }
        public StatusEnum StatusObj { get; set; }
        /// <summary>
        /// NodeQueries drops File nodes unless the query sets IncludeFile.
        /// </summary>
        public NodeTypeEnum NodeTypeObj { get; set; }
        public NodeFileMetadata FileMetadataObject { get; set; }
        public List<MetaField> MetadataObj { get; set; }
        public List<MetaField> MetadataContentObj { get; set; }
    }
}
