/*
 * Derives a property's access level from its FieldACL attributes, and attaches an entity so that
 * only its Open properties are marked for update.
 */
using System.Linq;
using System.Reflection;
using Microsoft.EntityFrameworkCore;

namespace Talrenia.Common.Security
{
    public static class SecurityExtentionMethods
    {
        // Only property level access is checked
        public static AclType AclAccessLevel(this PropertyInfo prop)
        {
            var fieldAcls = prop.GetCustomAttributes(typeof(FieldACL), true)
                    .Cast<FieldACL>()
                    .ToArray();
            if (fieldAcls.Length == 0)
                return AclType.Open;

            // Starting at Denied and keeping the smallest Access value, the result is never above
            // Denied; inherited attributes count too.
            AclType ret = AclType.Denied;

            foreach (var fa in fieldAcls)
            {
                var v = fa.Access;
                if(v < ret) ret = v;
            }

            return ret;
        }

        public static void SetEntityStateByAcl<T>(DbContext db, T entity)
        where T : class
        {
            // Attaching as Unchanged first means SaveChanges updates only the columns flagged
            // below.
            db.Entry(entity).State = EntityState.Unchanged;

            foreach (PropertyInfo p in entity.GetType().GetProperties())
            {
                // Skips virtual getters, collection types and key properties; an unmapped name
                // yields null, which is not false, so it is skipped too.
                if (!p.GetGetMethod()!.IsVirtual && !p.PropertyType.Name.Contains("ICollection")
                    && db.Entry(entity).Metadata.FindProperty(p.Name)?.IsKey() == false)
                {
                    if (p.AclAccessLevel() == AclType.Open)
                    {
                        db.Entry(entity).Property(p.Name).IsModified = true;
                    }
                }
            }
        }
    }
}
