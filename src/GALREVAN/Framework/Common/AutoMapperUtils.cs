namespace GALREVAN.Framework.Common
{
    public static class AutoMapperUtils
    {
        /// <summary>
        /// Copies every readable property of the source to the writable target property of the same
        /// name whose type accepts it; other target properties keep their defaults.
        /// </summary>
        public static TDst AutoMap<TSrc, TDst>(TSrc source) where TDst : new()
        {
            var target = new TDst();
            foreach (var targetProperty in typeof(TDst).GetProperties().Where(p => p.CanWrite))
            {
                var sourceProperty = typeof(TSrc).GetProperty(targetProperty.Name);
                if (sourceProperty != null && sourceProperty.CanRead
                    && targetProperty.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
                {
                    targetProperty.SetValue(target, sourceProperty.GetValue(source));
                }
            }
            return target;
        }
    }
}
