using Nest;
using System;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.ExtendBusiness.NodeExtend
{
    public interface INodeExtendService
    {
        /// <summary>
        /// Lấy thông tin của nhiều Nodes trực tiếp từ ES
        /// </summary>
        Task<string> GetAllNodesES(Guid applicationId, string body);

        /// <summary>
        /// Lấy kết quả từ ES
        /// </summary>
        Task<string> GetESQueryResult(Guid applicationId, SearchRequest searchRequest);
    }
}
