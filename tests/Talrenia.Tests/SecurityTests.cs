/*
 * Checks the reflection setup, which gathers navigation names and table information from a
 * context. It also checks the ACL helpers that copy properties and mark updates according to
 * FieldACL attributes. AclReflection is built from a setup that has already run ConfigureContext.
 */
using Microsoft.EntityFrameworkCore;
using Talrenia.Common.Helpers;
using Talrenia.Common.Security;
using Xunit;

namespace Talrenia.Tests;

public class SecurityTests
{
    [Fact]
    public void ReflectionSetupReadsNavigationsAndTables()
    {
        using var db = TestDb.Create();
        var setup = new EFReflectionSetup<TestDb>();
        setup.ConfigureContext(db);

        Assert.Contains("Contacts", setup.ForeignKeys[typeof(Company)]);
        // AllForeignKeys is static and is read on the non-generic type, so ConfigureContext also
        // fills this shared map.
        Assert.Contains("Company", EFReflectionSetup.AllForeignKeys[typeof(Contact)]);
        var company = setup.TableInfos.Single(t => t.ClrType == typeof(Company));
        // Record equality compares all five values. The display name comes from Company's
        // DisplayName attribute, and main is SQLite's default database name.
        Assert.Equal(new TableInfo(typeof(Company), "main", "Company", "dbo", "Customer company"), company);
        Assert.Equal("Contact", setup.TableInfos.Single(t => t.ClrType == typeof(Contact)).DisplayName);

        using var officeDb = new OfficeDb();
        var officeSetup = new EFReflectionSetup<OfficeDb>();
        officeSetup.ConfigureContext(officeDb);
        // Owned Address references show up as navigations of Office, while the owned type itself
        // lists none.
        Assert.Equal(new[] { "Home", "Work" }, officeSetup.ForeignKeys[typeof(Office)].Order());
        Assert.Empty(officeSetup.ForeignKeys[typeof(Address)]);
    }

    [Owned]
    public class Address
    {
        public string City { get; set; } = "";
    }

    public class Office
    {
        public int Id { get; set; }
        public Address? Home { get; set; }
        public Address? Work { get; set; }
    }

    private class OfficeDb : DbContext
    {
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) => optionsBuilder.UseSqlite("DataSource=:memory:");

        protected override void OnModelCreating(ModelBuilder modelBuilder) => modelBuilder.Entity<Office>();
    }

    [Fact]
    public void CopyByAclSkipsExcludedDeniedAndNavigationProperties()
    {
        using var db = TestDb.Create();
        var setup = new EFReflectionSetup<TestDb>();
        setup.ConfigureContext(db);
        var source = new Company { Id = Guid.NewGuid(), Name = "Acme", Secret = "s", Phone = "123", Contacts = { new Contact() } };
        var target = new Company();

        // Id is passed as excluded, Secret is Denied and Contacts is a navigation, so only Name
        // and Phone reach the target.
        new AclReflection(setup).ReflectionCopyByAcl(source, target, nameof(Company.Id));

        Assert.Equal("Acme", target.Name);
        Assert.Equal("123", target.Phone);
        Assert.Null(target.Secret);
        Assert.Equal(Guid.Empty, target.Id);
        Assert.Empty(target.Contacts);
    }

    [Fact]
    public void AccessLevelIsTheMostOpenAttribute()
    {
        // Phone carries both Denied and Open, and the most open one wins. Name, with no attribute,
        // counts as Open.
        Assert.Equal(AclType.Denied, typeof(Company).GetProperty(nameof(Company.Secret))!.AclAccessLevel());
        Assert.Equal(AclType.Open, typeof(Company).GetProperty(nameof(Company.Phone))!.AclAccessLevel());
        Assert.Equal(AclType.Open, typeof(Company).GetProperty(nameof(Company.Name))!.AclAccessLevel());
    }

    [Fact]
    public void UpdateByAclWritesOnlyOpenColumns()
    {
        var connection = TestDb.OpenConnection();
        var id = Guid.NewGuid();
        using (var db = TestDb.Create(connection))
        {
            db.UserName = "alice";
            db.Add(new Company { Id = id, Name = "Acme", Secret = "kept" });
            db.SaveChanges();
        }

        using (var db = TestDb.Create(connection))
        {
            var edited = new Company { Id = id, Name = "Globex", Secret = "overwritten" };
            // A detached entity with a changed Secret is attached. Only Open columns are written,
            // so the stored Secret and the add stamps from the first save survive.
            SecurityExtentionMethods.SetEntityStateByAcl(db, edited);
            db.SaveChanges();
        }

        using (var db = TestDb.Create(connection))
        {
            var row = db.Set<Company>().Single();
            Assert.Equal("Globex", row.Name);
            Assert.Equal("kept", row.Secret);
            Assert.Equal("alice", row.AddUser);
            Assert.NotNull(row.AddDate);
        }
    }
}
