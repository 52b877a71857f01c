/*
 * Checks that the exception parser pulls the statement, constraint, database, schema, table and
 * column out of SQL Server foreign key and reference conflict messages. It also checks that the
 * table maps to a configured TableInfo. Configure is static and runs before Parse.
 */
using Microsoft.EntityFrameworkCore;
using Talrenia.Common.Helpers;
using Talrenia.Common.Validation;
using Xunit;

namespace Talrenia.Tests;

public class ExceptionParserTests
{
    [Fact]
    public void ParsesForeignKeyConflictsOnly()
    {
        var companyTable = new TableInfo(typeof(Company), "Talrenia", "Company", "dbo", "Company");
        EfCoreExceptionParser.Configure(new EfCoreExceptionParserOptions { TableInfo = new[] { companyTable } });

        var insert = new DbUpdateException("save failed", new Exception(
            "The INSERT statement conflicted with the FOREIGN KEY constraint \"FK_Contact_Company_CompanyId\". The conflict occurred in database \"Talrenia\", table \"dbo.Company\", column 'Id'.\r\nThe statement has been terminated."));
        Assert.True(EfCoreExceptionParser.Parse(insert, out var data));
        Assert.Equal("INSERT", data!.Statement);
        Assert.Equal("FK_Contact_Company_CompanyId", data.Constraint);
        Assert.Equal("Talrenia", data.Database);
        Assert.Equal("dbo", data.Schema);
        Assert.Equal("Company", data.Table);
        Assert.Equal("Id", data.Column);
        Assert.Same(companyTable, data.TableInfo);

        var delete = new DbUpdateException("save failed", new Exception(
            "The DELETE statement conflicted with the REFERENCE constraint \"FK_Contact_Company_CompanyId\". The conflict occurred in database \"Talrenia\", table \"dbo.Contact\", column 'CompanyId'."));
        Assert.True(EfCoreExceptionParser.Parse(delete, out data));
        Assert.Equal(("DELETE", "Contact", "CompanyId"), (data!.Statement, data.Table, data.Column));
        // dbo.Contact is not in the configured list, so the match still succeeds but TableInfo
        // stays null.
        Assert.Null(data.TableInfo);

        var other = new DbUpdateException("save failed", new Exception(
            "Violation of PRIMARY KEY constraint 'PK_Company'. Cannot insert duplicate key in object 'dbo.Company'."));
        Assert.False(EfCoreExceptionParser.Parse(other, out data));
        Assert.Null(data);
    }
}
