/*
 * Supports property copying by reflection. Foreign-key names per type come from a shared static
 * map, and property lookups are cached for the whole process. Each candidate property is filtered
 * before its value goes to a caller-supplied callback. GetForeignKeys and GetPropertyInfo supply
 * the key set and the cached property that ReflectionCopyProcessProperty then needs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Linq;

namespace Talrenia.Common.Helpers
{
    public class EFReflectionSetup : IReflectionImplementation
    {
        /// <summary>
        /// Shared by all instances and replaced as a whole by derived types. Readers take one
        /// snapshot of it, so a concurrent swap cannot mix two maps.
        /// </summary>
        public static IImmutableDictionary<Type, IImmutableSet<string>> AllForeignKeys { get; protected set; } =
            ImmutableDictionary<Type, IImmutableSet<string>>.Empty;

        /// <summary>
        /// Lookup misses are cached as null too, so asking again for a missing property skips
        /// reflection.
        /// </summary>
        private static readonly ConcurrentDictionary<(Type, string), CachedProperty?> properties = new();

        public virtual IImmutableSet<string> GetForeignKeys(object source, object target)
        {
            var all = AllForeignKeys;
            var result = all.GetValueOrDefault(source.GetType()) ?? ImmutableHashSet<string>.Empty;
            var targetKeys = all.GetValueOrDefault(target.GetType());
            // Unions the source and target key names. For example, source {CompanyId} and target
            // {OwnerId} give {CompanyId, OwnerId}, and an unmapped target returns only the source
            // set.
            return targetKeys == null ? result : result.Union(targetKeys);
        }

        public virtual CachedProperty? GetPropertyInfo(Type type, string propertyName)
        {
            return properties.GetOrAdd((type, propertyName), key =>
            {
                var propertyInfo = key.Item1.GetProperty(key.Item2);
                return propertyInfo == null ? null : new CachedProperty(propertyInfo);
            });
        }

        public virtual void ReflectionCopyProcessProperty(object source, Func<string, object?, bool> processProperty, string[] exclude,
            Type targetType, IImmutableSet<string> foreignKeys, Type foreignKeyAttributeType, CachedProperty cachedProp)
        {
            var propertyInfo = cachedProp.PropertyInfo;
            // Skips excluded names, foreign-key names, properties marked with the given attribute
            // and write-only properties. The callback's bool result is ignored.
            if (exclude.Contains(propertyInfo.Name)
                || foreignKeys.Contains(propertyInfo.Name)
                || propertyInfo.IsDefined(foreignKeyAttributeType, true)
                || !propertyInfo.CanRead)
            {
                return;
            }

            processProperty(propertyInfo.Name, propertyInfo.GetValue(source));
        }
    }
}
