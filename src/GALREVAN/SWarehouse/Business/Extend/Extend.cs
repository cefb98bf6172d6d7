namespace GALREVAN.SWarehouse.Business.Extend
{
}
