/*
 * Replaces the node info update so that a change of parent is validated as a move and the node's
 * access list is rebuilt from its new ancestors. The current node is loaded first, and the request
 * is sorted into a move or a plain modify. Each path throws InvalidOperationException when its
 * checks fail, and only then is UpdateNodeRequestToFolder called. The node is read again
 * afterwards, so the response shows what was stored.
 */
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Business.Permissions;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Framework.Business;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.ExtendBusiness.NodeExtend
{
    public class LibraryNodeBaseService : NodeBaseService, INodeBaseService
    {
        /// <summary>
        /// The same INodeService given to the base class, used here for descendant and ancestor
        /// lookups.
        /// </summary>
        private readonly INodeService _nodeService;

        public LibraryNodeBaseService(
            FileSettings fileSettings,
            INodeService nodeService,
            INodeRepository nodeRepository,
            IFileRepository fileRepository,
            IPermissionValidatorResolver permissionValidatorResolver)
            : base(
                  fileSettings,
                  nodeService,
                  nodeRepository,
                  fileRepository,
                  permissionValidatorResolver)
        {
            _nodeService = nodeService;
        }

        public override async Task<GALREVAN.FileManagementService.Models.NodeFullResponseModel> PatchUpdateInfoAsync(Guid applicationId, Guid nodeId, GALREVAN.FileManagementService.Models.NodeBasePatchUpdateRequestModel model, RequestUser actor)
        {
            // Loaded before any check because its ParentId and Allow flags decide which path runs.
            var exist = await FindAsync(applicationId, nodeId, actor);

            // A ParentId other than the current parent is handled as a move: the AllowToMove flag
            // decides it. A null ParentId or the current one is no move, so AllowToModify decides.
            if (model.ParentId != null && model.ParentId != exist.ParentId)
            {
                // check allow to move
                if (!exist.AllowToMove)
                {
                    throw new InvalidOperationException("NodeDoesNotAllowToMove");
                }

                // check move to current node
                if (model.ParentId == exist.Id)
                {
                    throw new InvalidOperationException("NodeDoesNotAllowToMoveToCurrentNode");
                }

                // check move to child node
                var childNodes = (await _nodeService.GetDescendants(applicationId, nodeId)).Select(x => x.Id).ToList();
                // A descendant as the new parent would place the node under itself and make a
                // cycle in the tree.
                if (childNodes.Contains(model.ParentId.Value))
                {
                    throw new InvalidOperationException("NodeDoesNotAllowToMoveToChildNode");
                }

                // update aclobject
                if (model.ACLObject is null)
                {
                    // Without this, a request that omits ACLObject would start the merge below
                    // from no items and drop the node's own entries.
                    model.ACLObject = exist.ACLObject;
                }

                // update parent aclitem
                if (model.ParentId != exist.ParentId)
                {
                    // Ancestors of the target parent, not of the node's current position; a null
                    // result leaves ACLObject as set above.
                    var parentNodes = await _nodeService.GetAncestors(applicationId, model.ParentId);
                    if (parentNodes != null)
                    {
                        var aclItemsFromParent = parentNodes
                            .Where(x => x.ACLObject is not null && x.ACLObject.ACLItems.Any())
                            .SelectMany(x => x.ACLObject.ACLItems)
                            .ToList();
                        // The request's or carried-over items are merged with every item of the
                        // new ancestors, and the result gets this node's id as ObjectId.
                        var aclItems = GALREVAN.Framework.Entities.Utils.ACLUtils.CombineACLItems(model?.ACLObject?.ACLItems, aclItemsFromParent);
                        model.ACLObject = new GALREVAN.Framework.Entities.ACLObject
                        {
                            ObjectId = nodeId.ToString(),
                            ACLItems = aclItems.ToList()
                        };
                    }
                }
            }
            else
            {
                // check allow to modify
                if (!exist.AllowToModify)
                {
                    // Reached only when the parent is unchanged; a move never checks
                    // AllowToModify.
                    throw new InvalidOperationException("NodeDoesNotAllowToModify");
                }
            }

            await UpdateNodeRequestToFolder(applicationId, exist, model, actor);

            return await FindAsync(applicationId, nodeId, actor);
        }
    }
}
