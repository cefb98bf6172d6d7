/*
 * Maps a node entity to the shape the node services return. It keeps identity, tree position,
 * display fields, kind and metadata, and leaves out the application, type, status, publish and
 * search flags and the creation date.
 */
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Entities.Enums;
using GALREVAN.Framework.Entities.Metadata;
using System;
using System.Collections.Generic;

namespace GALREVAN.FileManagementService.Models
{
    /// <summary>
    /// A node as the services hand it out; its metadata lists are empty, not null, when none is stored.
    /// </summary>
    public class NodeFullResponseModel
    {
        public Guid Id { get; set; }
        public Guid? ParentId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public NodeTypeEnum NodeTypeObj { get; set; }
        public NodeFileMetadata FileMetadataObject { get; set; }
        public List<MetaField> MetadataObj { get; set; }
        public List<MetaField> MetadataContentObj { get; set; }

        public static NodeFullResponseModel FromEntity(NodeEntity entity)
        {
            // A null entity gives null, so callers can pass an unmatched lookup straight through;
            // the file metadata object and any non-null metadata lists are the entity's own
            // instances, not copies.
            return entity == null ? null : new NodeFullResponseModel
            {
                Id = entity.Id,
                ParentId = entity.ParentId,
                Code = entity.Code,
                Name = entity.Name,
                Description = entity.Description,
                ImageUrl = entity.ImageUrl,
                NodeTypeObj = entity.NodeTypeObj,
                FileMetadataObject = entity.FileMetadataObject,
                MetadataObj = entity.MetadataObj ?? new List<MetaField>(),
                MetadataContentObj = entity.MetadataContentObj ?? new List<MetaField>()
            };
        }
    }
}
