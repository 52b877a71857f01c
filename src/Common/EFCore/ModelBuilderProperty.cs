/*
 * Bundles one model property with its entity type and a fluent PropertyBuilder, so convention code
 * can both inspect and configure it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Talrenia.Common.EFCore;

public class ModelBuilderProperty
{
    public IMutableEntityType MutableEntityType { get; set; }
    public IMutableProperty MutableProperty { get; set; }
    public PropertyBuilder PropertyBuilder { get; set; }

    public ModelBuilderProperty(ModelBuilder modelBuilder, IMutableEntityType MutableEntityType, IMutableProperty MutableProperty)
    {
        this.MutableEntityType = MutableEntityType;
        this.MutableProperty = MutableProperty;
        // The builder targets the declaring type, which for an inherited property is the base
        // entity and not MutableEntityType.
        PropertyBuilder = modelBuilder.Entity(MutableProperty.DeclaringType.ClrType).Property(MutableProperty.Name);
    }
}
