namespace GALREVAN.Framework.Utils.Logger { }
