using System;

namespace GALREVAN.Dictionary.Entities
{
    /// <summary>
    /// A system parameter (a setting by key), table SysParams.
    /// </summary>
    public class SysParam
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
