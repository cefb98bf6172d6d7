namespace GALREVAN.Metadata.Models.Dictionary { }
