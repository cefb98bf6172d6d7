namespace GALREVAN.SLibrary.ExtendBusiness.NodeManagementExtended
{
}
