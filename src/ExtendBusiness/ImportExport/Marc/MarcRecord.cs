/*
 * Pairs a tag with lists of subfield values keyed by string; the dictionary starts empty.
 */
using System.Collections.Generic;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Marc
{
    public class MarcRecord
    {
        public string Tag { get; set; }
        public Dictionary<string, List<string>> Subfields { get; set; } = new();
    }
}
