namespace GALREVAN.Framework.BackgroundProcesses.ImportExport.Model { }
