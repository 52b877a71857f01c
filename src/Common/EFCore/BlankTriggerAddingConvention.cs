/*
 * Declares a trigger named after each table for every entity type when the model is finalized,
 * both for the main table and for each table mapping fragment, unless a trigger is already
 * declared for that table.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Talrenia.Common.EFCore
{
    public class BlankTriggerAddingConvention : IModelFinalizingConvention
    {
        public virtual void ProcessModelFinalizing(
            IConventionModelBuilder modelBuilder,
            IConventionContext<IConventionModelBuilder> context)
        {
            foreach (var entityType in modelBuilder.Metadata.GetEntityTypes())
            {
                HasTrigger(entityType);
            }
        }

        public virtual void HasTrigger(IConventionEntityType entityType)
        {
            var table = StoreObjectIdentifier.Create(entityType, StoreObjectType.Table);
            // Skips entities with no table, tables that already have a declared trigger, and
            // derived types in a TPH hierarchy, which share their base type's table.
            if (table != null
                && entityType.GetDeclaredTriggers().All(t => t.GetDatabaseName(table.Value) == null)
                && (entityType.BaseType == null || entityType.GetMappingStrategy() != RelationalAnnotationNames.TphMappingStrategy))
            {
                // A table named Orders gets Orders_Trigger; fromDataAnnotation false keeps it at
                // convention level, so explicit configuration can override it.
                entityType.Builder.HasTrigger(table.Value.Name + "_Trigger", fromDataAnnotation: false);
            }

            foreach (var fragment in entityType.GetMappingFragments(StoreObjectType.Table))
            {
                if (entityType.GetDeclaredTriggers().All(t => t.GetDatabaseName(fragment.StoreObject) == null))
                {
                    entityType.Builder.HasTrigger(fragment.StoreObject.Name + "_Trigger", fromDataAnnotation: false);
                }
            }
        }
    }
}
