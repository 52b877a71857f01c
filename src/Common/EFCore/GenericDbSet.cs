/*
 * Wraps an IQueryable of entities together with its DbContext, so it can be queried like a set
 * while adds and removes go straight to the context. Enumeration, query composition and async
 * enumeration go to the wrapped queryable. The key helpers look up the primary key in the context
 * model and use only its first property. Each instance keeps its own counter for temporary numeric
 * keys.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using System.Collections;
using System.Linq.Expressions;

namespace Talrenia.Common.EFCore;

public class GenericDbSet<TEntity> : IQueryable<TEntity>, IAsyncEnumerable<TEntity> where TEntity : class
{
    private readonly DbContext context;
    public IQueryable<TEntity> DbSet { get; }
    public Type ElementType => DbSet.ElementType;
    public Expression Expression => DbSet.Expression;
    public IQueryProvider Provider => DbSet.Provider;

    public GenericDbSet(DbContext context, IQueryable<TEntity> dbset)
    {
        this.context = context;
        DbSet = dbset;
    }

    public IEnumerator<TEntity> GetEnumerator()
    {
        return DbSet.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return DbSet.GetEnumerator();
    }

    /// <summary>
    /// Takes the first generic argument of the wrapped queryable's runtime type, so that type must
    /// be generic and carry the entity type first.
    /// </summary>
    public Type GetEntityType()
    {
        return DbSet.GetType().GenericTypeArguments[0];
    }

    /// <summary>
    /// Throws when the type is not in the model or has no primary key; New calls it only for this
    /// check.
    /// </summary>
    public virtual IKey GetPrimaryKey()
    {
        var entityType = context.Model.FindEntityType(GetEntityType());
        var primaryKey = entityType?.FindPrimaryKey();

        return primaryKey ?? throw new InvalidOperationException($"No primary key on {entityType?.ClrType.FullName}");
    }

    /// <summary>
    /// Builds p =&gt; p.Id == key for a key property named Id; the key's type must match the
    /// property's type, because Expression.Equal throws for an int key against a long property.
    /// </summary>
    protected virtual Expression<Func<TEntity, bool>> GetFindExpression<TKey>(TKey key)
    {
        var primaryKey = GetPrimaryKey();
        var property = primaryKey.Properties.First();

        var argParam = Expression.Parameter(typeof(TEntity), "p");
        var memberAccess = Expression.Property(argParam, property.Name);

        var constantValue = Expression.Constant(key);
        var applyKey = Expression.Equal(memberAccess, constantValue);

        var lambda = Expression.Lambda<Func<TEntity, bool>>(applyKey,
            argParam);
        return lambda;
    }

    public virtual TEntity? Find<TKey>(TKey key)
    {
        // The key is passed as the only key value, so only single-column keys can be found; no
        // match returns null.
        return context.Find(GetEntityType(), key) as TEntity;
    }

    public virtual async ValueTask<TEntity?> FindAsync<TKey>(TKey key)
    {
        return await context.FindAsync(GetEntityType(), key) as TEntity;
    }

    public virtual TEntity New()
    {
        GetPrimaryKey();
        // Needs a public parameterless constructor; the new entity is not attached to the context.
        var entity = (TEntity)Activator.CreateInstance(GetEntityType())!;
        return entity;
    }

    public virtual TEntity New(Action<TEntity> init)
    {
        var entity = New();
        init(entity);
        return entity;
    }

    /// <summary>
    /// Example: 0 for an int key, Guid.Empty for a Guid key, null for a string key.
    /// </summary>
    public virtual object? DefaultKeyValue()
    {
        var primaryKey = GetPrimaryKey();
        var property = primaryKey.Properties.First();
        if (property.ClrType.IsValueType)
        {
            return Activator.CreateInstance(property.ClrType);
        }
        return null;
    }

    private long _tempKeyValue = -1;

    /// <summary>
    /// Numeric keys get -1, -2, -3 on successive calls to the same instance, converted to the key
    /// type, which must be able to hold negative values.
    /// </summary>
    public object NewTempKeyValue()
    {
        var primaryKey = GetPrimaryKey();
        var property = primaryKey.Properties.First();
        if (property.ClrType == typeof(Guid))
        {
            return Guid.NewGuid();
        }
        else if (property.ClrType == typeof(string))
        {
            return Guid.NewGuid().ToString();
        }
        else
        {
            return Convert.ChangeType(_tempKeyValue--, property.ClrType);
        }
    }

    protected virtual void SetKeyValue(TEntity entity, object keyValue)
    {
        var primaryKey = GetPrimaryKey();
        var property = primaryKey.Properties.First();
        property.PropertyInfo!.SetValue(entity, keyValue);
    }

    public EntityEntry<TEntity> Add(TEntity entity)
    {
        return context.Add(entity);
    }

    public EntityEntry<TEntity> Remove(TEntity entity)
    {
        return context.Remove(entity);
    }

    public void AddRange(IEnumerable<TEntity> entities)
    {
        context.AddRange(entities);
    }

    public void AddRange(params TEntity[] entities)
    {
        context.AddRange(entities);
    }

    public void RemoveRange(IEnumerable<TEntity> entities)
    {
        context.RemoveRange(entities);
    }

    public void RemoveRange(params TEntity[] entities)
    {
        context.RemoveRange(entities);
    }

    IAsyncEnumerator<TEntity> IAsyncEnumerable<TEntity>.GetAsyncEnumerator(CancellationToken cancellationToken)
    {
        // Throws when the wrapped queryable does not support async enumeration.
        if (DbSet is IAsyncEnumerable<TEntity> asyncEnumerable)
            return asyncEnumerable.GetAsyncEnumerator(cancellationToken);
        throw new InvalidOperationException("DbSet does not implement IAsyncEnumerable");
    }
}
