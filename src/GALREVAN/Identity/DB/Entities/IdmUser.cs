/*
 * Holds one user account row of an application, with its type, its creation date and its group's
 * id, name and type kept as columns of that same row.
 */
using GALREVAN.Identity.Entities.Enums;
using System;

namespace GALREVAN.Identity.DB.Entities
{
    /// <summary>
    /// A user account with its group, table IdmUsers.
    /// </summary>
    public class IdmUser
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string UserName { get; set; }
        public string Name { get; set; }
        public UserTypeEnum Type { get; set; }
        public Guid? GroupId { get; set; }
        public string GroupName { get; set; }
        public string GroupType { get; set; }
        public DateTime? CreatedOnDate { get; set; }
    }
}
