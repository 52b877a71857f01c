/*
 * Applies column conventions to every property of an EF Core model while the model is being built.
 * OnModelCreating runs four passes. Each pass builds a fresh list of ModelBuilderProperty wrappers
 * for every property of every entity type, filters it with a virtual predicate and applies a
 * virtual builder step to each match. DateTime values become datetime2(7), decimals become
 * decimal(19,5), string AddUser and ChangeUser columns become nvarchar(256), and other plain
 * strings get a length and a Unicode setting. Properties with a Column attribute that sets
 * TypeName keep their own mapping, and so do properties that have no PropertyInfo.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Talrenia.Common.EFCore.FieldType;

namespace Talrenia.Common.EFCore;

public class DbContextSetup
{
    /// <summary>
    /// BuildStringProperty reads this only for a string property with no IStringLengthAttribute;
    /// changing it after OnModelCreating has run has no effect on the model.
    /// </summary>
    public int DefaultStringLength = 500;

    /// <summary>
    /// Only entity types already in the model when this runs are visited, so it must come after the
    /// entities are registered.
    /// </summary>
    public virtual void OnModelCreating(ModelBuilder modelBuilder)
    {
        DateTimeSetup(modelBuilder);
        DecimalSetup(modelBuilder);
        // StringSetup skips the same properties that AuditSetup matches, so an audit column gets
        // nvarchar(256) without the default length or Unicode settings.
        AuditSetup(modelBuilder);
        StringSetup(modelBuilder);
    }

    /// <summary>
    /// Creating each wrapper calls modelBuilder.Entity(...).Property(...), so every call touches
    /// every property and reflects the model as it is at that moment.
    /// </summary>
    public virtual List<ModelBuilderProperty> GetAllModelBuilderProperties(ModelBuilder modelBuilder)
    {
        var ret = new List<ModelBuilderProperty>();
        foreach (var mutableEntityType in modelBuilder.Model.GetEntityTypes())
        {
            foreach (var mutableProperty in mutableEntityType.GetProperties())
            {
                ret.Add(new ModelBuilderProperty(modelBuilder, mutableEntityType, mutableProperty));
            }
        }
        return ret;
    }

    /// <summary>
    /// Matches by exact name and string type only; a Column TypeName opts a property out, e.g.
    /// [Column(TypeName = "varchar(100)")] on AddUser keeps varchar(100).
    /// </summary>
    public virtual bool AuditPropertyFilter(ModelBuilderProperty p)
    {
        return
            (
                p.MutableProperty.ClrType == typeof(string)
                &&
                (
                    p.MutableProperty.Name == "AddUser"
                    ||
                    p.MutableProperty.Name == "ChangeUser"
                )
                &&
                p.MutableProperty.PropertyInfo != null
                &&
                !p.MutableProperty.PropertyInfo.GetCustomAttributes(false).OfType<ColumnAttribute>().Where(q => q.TypeName != null).Any()
            );
    }

    public virtual void BuildAuditProperty(ModelBuilderProperty property)
    {
        property.PropertyBuilder.HasColumnType("nvarchar(256)");
    }

    public virtual void AuditSetup(ModelBuilder modelBuilder)
    {
        var properties = GetAllModelBuilderProperties(modelBuilder).Where(AuditPropertyFilter);
        foreach (var property in properties)
        {
            BuildAuditProperty(property);
        }
    }

    public virtual bool DecimalPropertyFilter(ModelBuilderProperty p)
    {
        return
            (
                (
                    p.MutableProperty.ClrType == typeof(decimal) ||
                    p.MutableProperty.ClrType == typeof(decimal?)
                )
                &&
                p.MutableProperty.PropertyInfo != null
                &&
                !p.MutableProperty.PropertyInfo.GetCustomAttributes(false).OfType<ColumnAttribute>().Where(q => q.TypeName != null).Any()
            );
    }

    public virtual void BuildDecimalProperty(ModelBuilderProperty property)
    {
        property.PropertyBuilder.HasColumnType("decimal(19,5)");
    }

    public virtual void DecimalSetup(ModelBuilder modelBuilder)
    {
        var properties = GetAllModelBuilderProperties(modelBuilder).Where(DecimalPropertyFilter);
        foreach (var property in properties)
        {
            BuildDecimalProperty(property);
        }
    }

    public virtual bool DateTimePropertyFilter(ModelBuilderProperty p)
    {
        return
            (
                (
                    p.MutableProperty.ClrType == typeof(DateTime) ||
                    p.MutableProperty.ClrType == typeof(DateTime?)
                )
                &&
                p.MutableProperty.PropertyInfo != null
                &&
                !p.MutableProperty.PropertyInfo.GetCustomAttributes(false).OfType<ColumnAttribute>().Where(q => q.TypeName != null).Any()
            );
    }

    public virtual void BuildDateTimeProperty(ModelBuilderProperty property)
    {
        property.PropertyBuilder.HasColumnType("datetime2(7)");
    }

    public virtual void DateTimeSetup(ModelBuilder modelBuilder)
    {
        var properties = GetAllModelBuilderProperties(modelBuilder).Where(DateTimePropertyFilter);
        foreach (var property in properties)
        {
            BuildDateTimeProperty(property);
        }
    }

    public virtual bool StringPropertyFilter(ModelBuilderProperty p)
    {
        // Walks the entity's CLR type and each of its base types; if any namespace starts with
        // "Microsoft", none of that entity's properties get this convention.
        var t = p.MutableEntityType.ClrType;
        while (t is not null)
        {
            if (t.Namespace is not null && t.Namespace.StartsWith("Microsoft"))
            {
                return false;
            }
            t = t.BaseType;
        }
        if (p.MutableProperty.PropertyInfo == null)
        {
            return false;
        }
        else
        {
            // A string is handled only when nothing else fixes its length: no Column TypeName, no
            // MaxLength, no StringLength attribute, and not a foreign key.
            var attributes = p.MutableProperty.PropertyInfo.GetCustomAttributes(false);
            var columnAttribute = attributes.OfType<ColumnAttribute>().Where(q => q.TypeName != null).FirstOrDefault();
            var maxLengthAttribute = attributes.OfType<MaxLengthAttribute>().FirstOrDefault();
            var stringLengthAttribute = attributes.OfType<StringLengthAttribute>().FirstOrDefault();
            var foreignKey = p.MutableProperty.IsForeignKey();
            return
                (
                    p.MutableProperty.ClrType == typeof(string)
                    &&
                    p.MutableProperty.PropertyInfo != null
                    &&
                    columnAttribute == null
                    &&
                    maxLengthAttribute == null
                    &&
                    stringLengthAttribute == null
                    &&
                    foreignKey == false
                );
        }
    }

    /// <summary>
    /// Example: with no IStringLengthAttribute the length becomes DefaultStringLength (500); a
    /// StringLengthMaxAttribute sets no length but still applies its Unicode flag; any other
    /// implementation sets both its MaximumLength and its Unicode flag.
    /// </summary>
    public virtual void BuildStringProperty(ModelBuilderProperty property)
    {
        if (property.MutableProperty.PropertyInfo == null)
        {
        }
        else
        {
            var strLenAttrib = property.MutableProperty.PropertyInfo.GetCustomAttributes(false).OfType<IStringLengthAttribute>().FirstOrDefault();
            if (strLenAttrib == null)
            {
                property.PropertyBuilder.HasMaxLength(DefaultStringLength);
            }
            else
            {
                if (strLenAttrib is StringLengthMaxAttribute)
                {
                }
                else
                {
                    property.PropertyBuilder.HasMaxLength(strLenAttrib.MaximumLength);
                }
                property.PropertyBuilder.IsUnicode(strLenAttrib.Unicode);
            }
        }
    }

    public virtual void StringSetup(ModelBuilder modelBuilder)
    {
        // StringPropertyFilter alone would accept AddUser and ChangeUser, so the audit filter is
        // checked first.
        Func<ModelBuilderProperty, bool> filter =
            a =>
            AuditPropertyFilter(a) == false &&
            StringPropertyFilter(a);

        // ToList runs the filter over every property before any BuildStringProperty call changes
        // the model.
        var properties = GetAllModelBuilderProperties(modelBuilder).Where(filter).ToList();

        foreach (var property in properties)
        {
            BuildStringProperty(property);
        }
    }
}
