/*
 * Declares the reflection hooks that property copying depends on, plus CachedProperty.
 * CachedProperty pairs a PropertyInfo with its public setter, resolved once.
 */
using System;
using System.Collections.Immutable;
using System.Reflection;

namespace Talrenia.Common.Helpers
{
    public class CachedProperty
    {
        public PropertyInfo PropertyInfo { get; }
        public MethodInfo? SetMethod { get; }

        public CachedProperty(PropertyInfo propertyInfo)
        {
            PropertyInfo = propertyInfo;
            // GetSetMethod() returns only a public setter, so this is null for read-only
            // properties and non-public setters.
            SetMethod = propertyInfo.GetSetMethod();
        }
    }

    public interface IReflectionImplementation
    {
        IImmutableSet<string> GetForeignKeys(object source, object target);

        CachedProperty? GetPropertyInfo(Type type, string propertyName);

        void ReflectionCopyProcessProperty(object source, Func<string, object?, bool> processProperty, string[] exclude,
            Type targetType, IImmutableSet<string> foreignKeys, Type foreignKeyAttributeType, CachedProperty cachedProp);
    }
}
