/*
 * Fills audit columns on tracked entities before saving: on each added or modified entry it finds
 * properties named AddDate, AddUser, ChangeDate and ChangeUser and sets them from one shared
 * timestamp and the given user name. Creation stamps are filled on insert and held at their loaded
 * values on update, while change stamps are written in both cases.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace Talrenia.Common.EFCore
{
    public class AuditHelper
    {
        public virtual void SaveChangesAudit(DbContext db, string UserName)
        {
            // Taken once, so every entry handled in this call gets the same timestamp.
            var dt = DateTimeOffset.Now;
            // Materialized first so the list is fixed before any values change; deleted and
            // unchanged entries are not touched.
            var changedEntries = db.ChangeTracker.Entries().Where(a => a.State == EntityState.Added || a.State == EntityState.Modified).ToList();

            foreach (var e in changedEntries)
            {
                foreach (string p in e.CurrentValues.Properties.Select(a => a.Name))
                {
                    var type = e.Property(p).Metadata.ClrType;
                    // Unwraps nullable types so DateTimeOffset? and DateTime? properties pass the
                    // same checks below; a property of any other type is left alone.
                    var underlyingType = Nullable.GetUnderlyingType(type);
                    if (underlyingType != null)
                    {
                        type = underlyingType;
                    }

                    if (e.State == EntityState.Added)
                    {
                        // A value the caller already set is kept; only a null AddDate is filled.
                        if (p == "AddDate" && e.Property("AddDate").CurrentValue == null)
                        {
                            if (type == typeof(DateTimeOffset))
                            {
                                e.Property("AddDate").CurrentValue = dt;
                            }
                            else if (type == typeof(DateTime))
                            {
                                // DateTime properties get the local clock time with the offset
                                // dropped.
                                e.Property("AddDate").CurrentValue = dt.DateTime;
                            }
                        }
                        else if (p == "AddUser" && e.Property("AddUser").CurrentValue == null
                                && UserName != null)
                        {
                            e.Property("AddUser").CurrentValue = UserName;
                        }
                    }
                    else if (e.State == EntityState.Modified)
                    {
                        if (p == "AddDate")
                        {
                            // On update the creation stamp is reset to its loaded value and left
                            // out of the UPDATE, so edits to AddDate or AddUser are discarded.
                            e.Property("AddDate").CurrentValue = e.Property("AddDate").OriginalValue;
                            e.Property("AddDate").IsModified = false;
                        }
                        else if (p == "AddUser")
                        {
                            e.Property("AddUser").CurrentValue = e.Property("AddUser").OriginalValue;
                            e.Property("AddUser").IsModified = false;
                        }
                    }

                    // ChangeDate and ChangeUser are overwritten on both inserts and updates; with
                    // a null UserName, ChangeUser keeps its value.
                    if (p == "ChangeDate")
                    {
                        if (type == typeof(DateTimeOffset))
                        {
                            e.Property("ChangeDate").CurrentValue = dt;
                        }
                        else if (type == typeof(DateTime))
                        {
                            e.Property("ChangeDate").CurrentValue = dt.DateTime;
                        }
                    }
                    else if (p == "ChangeUser" && UserName != null)
                    {
                        e.Property("ChangeUser").CurrentValue = UserName;
                    }
                }
            }
        }
    }
}
