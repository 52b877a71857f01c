/*
 * Defines the test entities and an SQLite-backed context that wires the shared conventions,
 * generic sets and auditing into EF Core. Create opens a fresh in-memory connection unless one is
 * passed and builds the schema, so contexts given the same connection see the same rows.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Talrenia.Common.EFCore;
using Talrenia.Common.EFCore.FieldType;
using Talrenia.Common.Models;
using Talrenia.Common.Security;

namespace Talrenia.Tests;

[DisplayName("Customer company")]
public class Company : ICompany<Guid>
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    [FieldACL(AclType.Denied)]
    public string? Secret { get; set; }
    /// <summary>
    /// Two attributes on one property: AclAccessLevel takes the most open one, so Phone counts as
    /// Open.
    /// </summary>
    [FieldACL(AclType.Denied), FieldACL(AclType.Open)]
    public string? Phone { get; set; }
    public decimal CreditLimit { get; set; }
    [StringLengthMax(Unicode = false)]
    public string? Notes { get; set; }
    public DateTime? AddDate { get; set; }
    public string? AddUser { get; set; }
    public DateTime? ChangeDate { get; set; }
    public string? ChangeUser { get; set; }
    public virtual ICollection<Contact> Contacts { get; set; } = new List<Contact>();
    public string Label => Name;
}

public class Contact : IContact<Guid>
{
    public int Id { get; set; }
    [MaxLength(50)]
    public string? Email { get; set; }
    public Guid CompanyId { get; set; }
    public virtual Company? Company { get; set; }
}

public class ErrorLogEntry : IErrorLog<Guid>
{
    public Guid Id { get; set; }
    public string? ErrorLevel { get; set; }
    public string? Source { get; set; }
    public string? Message { get; set; }
    public string? StackTrace { get; set; }
    public Guid? Batch { get; set; }
}

public class TestDb : DbContext, IErrorLogDbContext<Guid>
{
    public string? UserName { get; set; }
    /// <summary>
    /// Each access builds a new GenericDbSet over the concrete set, so anything a wrapper holds is
    /// not kept between accesses.
    /// </summary>
    public GenericDbSet<IErrorLog<Guid>> ErrorLog => new(this, Set<ErrorLogEntry>());
    public GenericDbSet<ICompany<Guid>> Companies => new(this, Set<Company>());
    public GenericDbSet<IContact<Guid>> Contacts => new(this, Set<Contact>());

    public TestDb(DbContextOptions<TestDb> options) : base(options)
    {
    }

    public static TestDb Create(SqliteConnection? connection = null)
    {
        // An in-memory database lives only while its connection is open, so passing one connection
        // to several contexts is how they share data.
        connection ??= OpenConnection();
        var db = new TestDb(new DbContextOptionsBuilder<TestDb>().UseSqlite(connection).Options);
        db.Database.EnsureCreated();
        return db;
    }

    public static SqliteConnection OpenConnection()
    {
        var connection = new SqliteConnection("DataSource=:memory:");
        connection.Open();
        return connection;
    }

    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        // Registered as a convention so every entity type gets its blank trigger when the model is
        // built.
        configurationBuilder.Conventions.Add(_ => new BlankTriggerAddingConvention());
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Company>();
        modelBuilder.Entity<Contact>();
        modelBuilder.Entity<ErrorLogEntry>().ToTable("ErrorLog");
        new DbContextSetup().OnModelCreating(modelBuilder);
    }

    public override int SaveChanges()
    {
        // Auditing runs before base.SaveChanges, so its stamps are part of the same save. Only
        // this parameterless overload is overridden, and UserName is passed even when it is null.
        new AuditHelper().SaveChangesAudit(this, UserName!);
        return base.SaveChanges();
    }
}
