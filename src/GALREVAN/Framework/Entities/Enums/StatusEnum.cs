namespace GALREVAN.Framework.Entities.Enums
{
    /// <summary>
    /// Reception status of a record. The import (Pending, AwaitApproval, Approved) and the report
    /// (Waiting_Approval, Pending_Approval, Reviewed) label the same three states alike
    /// ("Chờ tiếp nhận", "Đang tiếp nhận", "Đã tiếp nhận"), so the second names are aliases.
    /// </summary>
    public enum StatusEnum
    {
        Pending = 0,
        AwaitApproval = 1,
        Approved = 2,
        Waiting_Approval = Pending,
        Pending_Approval = AwaitApproval,
        Reviewed = Approved
    }
}
