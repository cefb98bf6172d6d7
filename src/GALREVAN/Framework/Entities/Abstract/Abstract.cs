namespace GALREVAN.Framework.Entities.Abstract { }
