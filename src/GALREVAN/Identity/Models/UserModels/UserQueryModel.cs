using GALREVAN.Identity.Entities.Enums;
using System;
using System.Collections.Generic;

namespace GALREVAN.Identity.Models.UserModels
{
    /// <summary>
    /// Filter of a user search; PageSize caps the number of users returned.
    /// </summary>
    public class UserQueryModel
    {
        public int PageSize { get; set; }
        public List<UserTypeEnum> UserTypes { get; set; }
        public DateTime? CreatedOnDateFrom { get; set; }
        public DateTime? CreatedOnDateTo { get; set; }
    }
}
