namespace GALREVAN.Framework.Cache { }
