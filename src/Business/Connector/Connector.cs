namespace GALREVAN.SLibrary.Business.Connector
{
}
