/*
 * Runs an end-to-end demo on an in-memory SQLite database. It registers ExampleDb with dependency
 * injection and builds the schema, then adds companies with contacts through GenericDbSet and
 * saves them through the overridden SaveChanges, which calls AuditHelper first. It looks one
 * company up by a parsed key and prints table and navigation metadata from EFReflectionSetup. It
 * then copies that company by ACL and writes an ACL-filtered edit from a second scope. Last, it
 * logs through the logger factory and reads the ErrorLog table back. Every scope shares the one
 * open connection, so all contexts see the same database.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Talrenia.Common.EFCore;
using Talrenia.Common.Helpers;
using Talrenia.Common.Models;
using Talrenia.Common.Security;
using Talrenia.Common.Validation;

namespace Talrenia.Example;

public class Company : ICompany<Guid>
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// Marked Denied. The edit step in Main sets this to 999999, and the no-tracking read
    /// afterwards prints what actually reached the database.
    /// </summary>
    [FieldACL(AclType.Denied)]
    public decimal CreditLimit { get; set; }
    /// <summary>
    /// Main never sets the four audit fields itself; Print shows whatever the save path stored in
    /// them.
    /// </summary>
    public DateTime? AddDate { get; set; }
    public string? AddUser { get; set; }
    public DateTime? ChangeDate { get; set; }
    public string? ChangeUser { get; set; }
    /// <summary>
    /// Starts as an empty list, so Main can add a contact right after New without a null check.
    /// </summary>
    public virtual ICollection<Contact> Contacts { get; set; } = new List<Contact>();
}

public class Contact : IContact<Guid>
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// Main leaves this unset and only adds the contact to Company.Contacts; EF relationship fixup
    /// fills it from the parent's key on save.
    /// </summary>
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

/// <summary>
/// Receives its options from AddDbContext. It also implements IErrorLogDbContext&lt;Guid&gt;, which
/// Main resolves to this same scoped instance.
/// </summary>
public class ExampleDb(DbContextOptions<ExampleDb> options) : DbContext(options), IErrorLogDbContext<Guid>
{
    /// <summary>
    /// Passed to AuditHelper on every SaveChanges. It defaults to "example", and the edit scope in
    /// Main switches it to "editor".
    /// </summary>
    public string UserName { get; set; } = "example";
    /// <summary>
    /// Each read builds a new wrapper over the EF set, typed by the interface rather than the
    /// entity class.
    /// </summary>
    public GenericDbSet<IErrorLog<Guid>> ErrorLog => new(this, Set<ErrorLogEntry>());
    public GenericDbSet<ICompany<Guid>> Companies => new(this, Set<Company>());
    public GenericDbSet<IContact<Guid>> Contacts => new(this, Set<Contact>());

    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder) =>
        configurationBuilder.Conventions.Add(_ => new BlankTriggerAddingConvention());

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Company>();
        modelBuilder.Entity<Contact>();
        // Maps the log entity to a table named "ErrorLog" instead of the name EF would derive from
        // the class or property.
        modelBuilder.Entity<ErrorLogEntry>().ToTable("ErrorLog");
        // Runs after the three entity registrations above, so it sees them already in the model.
        new DbContextSetup().OnModelCreating(modelBuilder);
    }

    public override int SaveChanges()
    {
        // Runs before the base save, so anything the audit step changes on tracked entries is
        // written in the same save.
        new AuditHelper().SaveChangesAudit(this, UserName);
        return base.SaveChanges();
    }
}

public static class Program
{
    /// <summary>
    /// The :u format applies only when a date is present; a null date prints as empty text.
    /// </summary>
    static void Print(Company c) =>
        Console.WriteLine($"  {c.Id} {c.Name}, credit limit {c.CreditLimit}, added {c.AddDate:u} by {c.AddUser}, changed {c.ChangeDate:u} by {c.ChangeUser}");

    public static void Main(string[] args)
    {
        // With no arguments the demo uses one company named "Acme"; each argument otherwise
        // becomes one company.
        var names = args.Length > 0 ? args : new[] { "Acme" };
        // An in-memory SQLite database lives only while its connection is open. The connection is
        // opened here once and handed to UseSqlite, and it stays open until Main ends.
        using var connection = new SqliteConnection("DataSource=:memory:");
        connection.Open();
        var services = new ServiceCollection();
        services.AddDbContext<ExampleDb>(o => o.UseSqlite(connection));
        services.AddScoped<IErrorLogDbContext<Guid>>(sp => sp.GetRequiredService<ExampleDb>());
        services.AddLogging(b => b.AddTalreniaDbLogger<Guid>());
        using var provider = services.BuildServiceProvider();
        using var scope = provider.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ExampleDb>();
        // Builds the schema straight from the model, with no migrations involved.
        db.Database.EnsureCreated();

        Console.WriteLine("Added through GenericDbSet.New/Add:");
        // The set is typed as ICompany<Guid>, so both the initializer argument and the result are
        // cast back to Company.
        var companies = names.Select(name => (Company)db.Companies.New(c => ((Company)c).Name = name)).ToList();
        // Gives each company a credit limit of 1000 and one contact; for "Acme" the contact is
        // named "Acme buyer".
        companies.ForEach(c => { c.CreditLimit = 1000; c.Contacts.Add(new Contact { Name = $"{c.Name} buyer" }); db.Companies.Add(c); });
        db.SaveChanges();
        companies.ForEach(Print);

        // Round-trips the key through text, turning the Guid into a string and parsing it back to
        // a Guid.
        var key = KeyHelper.ParseKeyValue<Guid>(companies[0].Id.ToString());
        // The key was just saved, so the lookup is expected to succeed; the null-forgiving cast
        // relies on that.
        var found = (Company)db.Companies.Find(key)!;
        Console.WriteLine($"Found by key {key}: {found.Name}");

        var setup = new EFReflectionSetup<ExampleDb>();
        // ConfigureContext is called before TableInfos and ForeignKeys are read, and they are
        // printed only after it.
        setup.ConfigureContext(db);
        Console.WriteLine("Tables:");
        foreach (var t in setup.TableInfos)
            Console.WriteLine($"  {t.Database}.{t.Schema}.{t.Name} = {t.ClrType.Name} \"{t.DisplayName}\"");
        Console.WriteLine("Navigations:");
        foreach (var (type, navigations) in setup.ForeignKeys)
            Console.WriteLine($"  {type.Name}: {string.Join(", ", navigations)}");
        // Hands the same table list to the exception parser, so parsed errors can be matched to
        // mapped tables.
        EfCoreExceptionParser.Configure(new EfCoreExceptionParserOptions { TableInfo = setup.TableInfos });

        var copy = new Company();
        // Id is excluded, so on the copy it stays Guid.Empty.
        new AclReflection(setup).ReflectionCopyByAcl(found, copy, nameof(Company.Id));
        Console.WriteLine($"Copied by ACL from {found.Name} (Id excluded):");
        foreach (var p in typeof(Company).GetProperties())
            Console.WriteLine($"  {p.Name}: {(Equals(p.GetValue(found), p.GetValue(copy)) ? "copied" : "not copied")}");

        // A fresh scope gives a new ExampleDb that is not tracking found. That lets a detached
        // Company with the same Id be attached here.
        using (var editScope = provider.CreateScope())
        {
            var editDb = editScope.ServiceProvider.GetRequiredService<ExampleDb>();
            editDb.UserName = "editor";
            var edited = new Company { Id = found.Id, Name = found.Name + " Ltd", CreditLimit = 999999 };
            // The entity state is set from the field ACLs before saving, instead of marking the
            // whole entity modified.
            SecurityExtentionMethods.SetEntityStateByAcl(editDb, edited);
            editDb.SaveChanges();
        }
        Console.WriteLine("Updated by ACL (name open, credit limit denied):");
        // AsNoTracking makes the query read the stored row. A tracking query on db would return
        // the already-tracked found instance with its old values.
        Print(db.Set<Company>().AsNoTracking().Single(c => c.Id == found.Id));

        var factory = provider.GetRequiredService<ILoggerFactory>();
        factory.CreateLogger(typeof(Program).FullName!).LogInformation("Example finished with {Count} companies", companies.Count);
        // Uses a category outside the program's namespace; the ErrorLog listing below shows
        // whether that entry was stored.
        factory.CreateLogger("Vendor.Library").LogWarning("This category is left out");
        Console.WriteLine("ErrorLog rows:");
        // Enumerates through the GenericDbSet on the first context, after both log calls.
        foreach (var row in db.ErrorLog)
            Console.WriteLine($"  {row.ErrorLevel} [{row.Source}] {row.Message}");
    }
}
