namespace GALREVAN.Framework.Entities.Base { }
