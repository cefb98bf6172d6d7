namespace GALREVAN.SWarehouse.Entities.Entities
{
}
