namespace GALREVAN.Framework.DB.Queries { }
