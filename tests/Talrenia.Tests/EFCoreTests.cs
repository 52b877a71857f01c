/*
 * Exercises the column conventions, the trigger convention, save-time auditing, the generic set
 * wrapper and key parsing against TestDb. Each fact creates its own in-memory SQLite context, so
 * no rows are shared between tests.
 */
using Microsoft.EntityFrameworkCore;
using Talrenia.Common.EFCore;
using Xunit;

namespace Talrenia.Tests;

public class EFCoreTests
{
    [Fact]
    public void ModelConventionsSetColumnTypesAndLengths()
    {
        using var db = TestDb.Create();
        var company = db.Model.FindEntityType(typeof(Company))!;
        var contact = db.Model.FindEntityType(typeof(Contact))!;

        Assert.Equal("datetime2(7)", company.FindProperty("AddDate")!.GetColumnType());
        Assert.Equal("decimal(19,5)", company.FindProperty("CreditLimit")!.GetColumnType());
        Assert.Equal("nvarchar(256)", company.FindProperty("ChangeUser")!.GetColumnType());
        Assert.Equal(500, company.FindProperty("Name")!.GetMaxLength());
        // Notes uses StringLengthMax with Unicode false, so the test expects no length limit and a
        // non-Unicode column, while Name, which has no attribute, gets 500.
        Assert.Null(company.FindProperty("Notes")!.GetMaxLength());
        Assert.False(company.FindProperty("Notes")!.IsUnicode());
        Assert.Equal(50, contact.FindProperty("Email")!.GetMaxLength());
    }

    [Fact]
    public void BlankTriggerIsAddedToEveryTable()
    {
        using var db = TestDb.Create();
        // ToDictionary throws on a repeated table name, and Single throws unless an entity has
        // exactly one declared trigger, so building this map already checks that there is one
        // trigger per table.
        var triggers = db.Model.GetEntityTypes().ToDictionary(e => e.GetTableName()!, e => e.GetDeclaredTriggers().Single().GetDatabaseName());

        Assert.Equal("Company_Trigger", triggers["Company"]);
        Assert.Equal("Contact_Trigger", triggers["Contact"]);
        // The ErrorLog name comes from the ToTable mapping, not from the class name.
        Assert.Equal("ErrorLog_Trigger", triggers["ErrorLog"]);
    }

    [Fact]
    public void AuditStampsAddedRowsAndKeepsAddStampsOnUpdate()
    {
        using var db = TestDb.Create();
        // TestDb.SaveChanges hands UserName to the audit helper, so it is set before each save.
        db.UserName = "alice";
        var company = new Company { Id = Guid.NewGuid(), Name = "Acme" };
        db.Add(company);
        db.SaveChanges();
        Assert.NotNull(company.AddDate);
        Assert.Equal("alice", company.AddUser);
        Assert.Equal("alice", company.ChangeUser);
        var added = company.AddDate;

        db.UserName = "bob";
        // Overwriting the add stamps before the second save checks that a modified row keeps its
        // first add user and date, and that only the change stamps move.
        company.AddUser = "mallory";
        company.AddDate = DateTime.MinValue;
        company.Name = "Acme 2";
        db.SaveChanges();
        Assert.Equal("alice", company.AddUser);
        Assert.Equal(added, company.AddDate);
        Assert.Equal("bob", company.ChangeUser);
        // Uses >= because both saves may fall within the same clock tick.
        Assert.True(company.ChangeDate >= added);
    }

    [Fact]
    public async Task GenericDbSetWorksOverTheConcreteSet()
    {
        using var db = TestDb.Create();
        // The initializer receives the interface type, so the cast is needed to reach Name. The
        // Guid key is assigned separately before Add.
        var company = (Company)db.Companies.New(c => ((Company)c).Name = "Acme");
        company.Id = Guid.NewGuid();
        db.Companies.Add(company);
        db.Contacts.AddRange(new Contact { CompanyId = company.Id }, new Contact { CompanyId = company.Id });
        db.SaveChanges();

        Assert.Equal(1, db.Companies.Count());
        Assert.Same(company, db.Companies.Find(company.Id));
        Assert.Same(company, await db.Companies.FindAsync(company.Id));
        var contacts = new List<object>();
        await foreach (var contact in db.Contacts)
            contacts.Add(contact);
        Assert.Equal(2, contacts.Count);

        Assert.Equal(Guid.Empty, db.Companies.DefaultKeyValue());
        Assert.Equal(0, db.Contacts.DefaultKeyValue());
        Assert.IsType<Guid>(db.Companies.NewTempKeyValue());
        // Kept in one variable because each db.Contacts access builds a new wrapper. Calls on this
        // one wrapper count down from -1 to -2.
        var contactSet = db.Contacts;
        Assert.Equal(-1, contactSet.NewTempKeyValue());
        Assert.Equal(-2, contactSet.NewTempKeyValue());

        db.Contacts.RemoveRange(db.Contacts.ToList());
        db.Companies.Remove(company);
        db.SaveChanges();
        Assert.Equal(0, db.Companies.Count());
        Assert.Equal(0, db.Contacts.Count());
    }

    [Fact]
    public void KeyHelperParsesSupportedKeyTypesOnly()
    {
        var guid = Guid.NewGuid();
        Assert.Equal(guid, KeyHelper.ParseKeyValue<Guid>(guid.ToString()));
        Assert.Equal(42, KeyHelper.ParseKeyValue<int>("42"));
        Assert.Equal(42L, KeyHelper.ParseKeyValue<long>("42"));
        Assert.Equal(15m, KeyHelper.ParseKeyValue<decimal>("15"));
        Assert.Equal("A-1", KeyHelper.ParseKeyValue<string>("A-1"));
        // DateTime is outside the supported key types, so parsing throws instead of converting.
        Assert.Throws<InvalidOperationException>(() => KeyHelper.ParseKeyValue<DateTime>("2026-01-01"));
    }
}
