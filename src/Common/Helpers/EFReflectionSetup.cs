/*
 * Reads a DbContext's model to record, per CLR entity type, its navigation property names and the
 * table, schema, database and display name it maps to. ConfigureContext runs both steps.
 * Navigation names are kept per instance in ForeignKeys and merged into the base class's
 * AllForeignKeys, so sets from earlier contexts are kept and extended. Both results stay empty
 * until ConfigureContext or the matching Configure method runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Talrenia.Common.Helpers
{
    public class EFReflectionSetup<TDbContext> : EFReflectionSetup, IEFReflectionSetup<TDbContext>
        where TDbContext : DbContext
    {
        /// <summary>
        /// Despite the name, the sets hold navigation property names as read from the model.
        /// </summary>
        public IReadOnlyDictionary<Type, IImmutableSet<string>> ForeignKeys => _foreignKeys;
        private Dictionary<Type, IImmutableSet<string>> _foreignKeys = new();

        public IImmutableList<TableInfo> TableInfos { get; protected set; } =
            ImmutableList<TableInfo>.Empty;

        public virtual string DefaultSchema { get; set; } = "dbo";

        public EFReflectionSetup() : base()
        {
        }
        
        public virtual void ConfigureContext(DbContext dbContext)
        {
            ConfigureForeignKeys(dbContext);
            ConfigureTableInfos(dbContext);
        }
        
        public virtual void ConfigureForeignKeys(DbContext dbContext)
        {
            var foreignKeyProperties = GetForeignKeyProperties(dbContext);
            foreach (var kv in foreignKeyProperties)
            {
                // Replaces the set for a type, so a second call overwrites this instance's entries
                // rather than adding to them.
                _foreignKeys[kv.Key] = kv.Value.ToImmutableHashSet();
            }

            var res = AllForeignKeys
                .ToDictionary(a => a.Key, a => a.Value);
            
            foreach (var kv in _foreignKeys)
            {
                if (res.ContainsKey(kv.Key))
                {
                    // Known types are unioned: with {Order: Customer} already present and {Order:
                    // Lines} found now, Order ends up with both Customer and Lines.
                    res[kv.Key] = res[kv.Key].Union(kv.Value);
                }
                else
                {
                    res.Add(kv.Key, kv.Value);
                }
            }

            
            AllForeignKeys = res.ToImmutableDictionary();
        }

        protected virtual Dictionary<Type, List<string>> GetForeignKeyProperties(DbContext db)
        {
            var result = new Dictionary<Type, List<string>>();
            var entityTypes = db.Model.GetEntityTypes().ToList();
            foreach (var entityType in entityTypes)
            {
                var navigations = entityType.GetNavigations();
                var names = navigations.Select(a => a.Name).ToList();
                // TryAdd fails when several entity types share one CLR type, as owned or
                // shared-type entities can; their names are appended, and duplicates drop out in
                // the later hash set.
                if (!result.TryAdd(entityType.ClrType, names))
                    result[entityType.ClrType].AddRange(names);
            }

            return result;
        }

        public virtual void ConfigureTableInfos(DbContext dbContext)
        {
            var tableInfos = GetTableInfos(dbContext);
            TableInfos = tableInfos.ToImmutableList();
        }

        protected virtual List<TableInfo> GetTableInfos(DbContext db)
        {
            List<TableInfo> result = new List<TableInfo>();
            var entityTypes = db.Model.GetEntityTypes().ToList();
            var databaseName = db.Database.GetDbConnection().Database;
            
            foreach (var entityType in entityTypes)
            {
                string? name = entityType.GetTableName();
                // Falls back to DefaultSchema, so schema is never null here.
                string? schema = entityType.GetSchema() ?? DefaultSchema;
                var displayName = GetDisplayName(entityType);
                
                // Entity types without a table name are left out of the list.
                if (name != null)
                    result.Add(new TableInfo(entityType.ClrType, databaseName, name, schema, displayName));
            }

            return result;
        }

        protected virtual string GetDisplayName(IEntityType entityType)
        {
            Type type = entityType.ClrType;
            var displayNameAttribute = type.GetCustomAttribute<DisplayNameAttribute>();
            var n = displayNameAttribute?.DisplayName;
            // A missing or blank DisplayName falls back to the CLR type name, so an unannotated
            // class Order shows as Order.
            if (string.IsNullOrWhiteSpace(n))
                n = entityType.ClrType.Name;

            return n;
        }
    }
}
