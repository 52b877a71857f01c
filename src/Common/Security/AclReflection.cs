/*
 * Copies property values from one object onto another by name, but writes only to target
 * properties whose ACL level is Open. Property lookups and the per-property copy go through the
 * injected IReflectionImplementation, which receives a local callback that does the actual write.
 */
using System;
using System.Diagnostics;
using Talrenia.Common.Helpers;

namespace Talrenia.Common.Security
{
    
    public class AclReflection
    {
        private readonly IReflectionImplementation ReflectionImplementation;

        public AclReflection(IReflectionImplementation reflectionImplementation)
        {
            ReflectionImplementation = reflectionImplementation;
        }

        public virtual void ReflectionCopyByAcl(object source, object target, params string[] exclude)
        {
            Type sourceType = source.GetType();
            Type targetType = target.GetType();

            // Looked up once per call and shared by every property.
            var foreignKeys = ReflectionImplementation.GetForeignKeys(source, target);
            var foreignKeyAttributeType = typeof(System.ComponentModel.DataAnnotations.Schema.ForeignKeyAttribute);

            // Returns false when the target lacks the property or its ACL level is not Open; a
            // matching property without a setter still returns true, though nothing is written.
            bool ProcessProperty(string propertyName, object value)
            {
                var targetProp = ReflectionImplementation.GetPropertyInfo(targetType, propertyName);
                if (targetProp != null)
                {
                    if(targetProp.PropertyInfo.AclAccessLevel() != AclType.Open)
                        return false;

                    var setter = targetProp.SetMethod;
                    setter?.Invoke(target, new object[] {value});
                    return true;
                }

                return false;
            }

            foreach (var currentProp in sourceType.GetProperties())
            {
                var cachedProp = ReflectionImplementation.GetPropertyInfo(sourceType, currentProp.Name);
                // Checked only in debug builds.
                Debug.Assert(cachedProp != null, "cachedProp != null");

                ReflectionImplementation.ReflectionCopyProcessProperty(source, 
                    ProcessProperty, 
                    exclude, 
                    targetType, 
                    foreignKeys,
                    foreignKeyAttributeType,
                    cachedProp);
            }
        }
    }
}
