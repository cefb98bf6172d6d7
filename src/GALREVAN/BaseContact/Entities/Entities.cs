namespace GALREVAN.BaseContact.Entities
{
}
