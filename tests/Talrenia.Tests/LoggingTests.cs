/*
 * Exercises Logger<Guid> both directly and through the logging provider registration, reading
 * ErrorLogEntry rows back to check level, message, source and batch. The provider facts go through
 * LogThroughProvider, which builds a DI container over one open SQLite connection so rows written
 * in one scope can be read from another.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Talrenia.Common.EFCore;
using Talrenia.Common.Helpers;
using Xunit;
using Logger = Talrenia.Common.Helpers.Logger<System.Guid>;

namespace Talrenia.Tests;

public class LoggingTests
{
    [Fact]
    public void LoggerWritesOneRowPerCall()
    {
        using var db = TestDb.Create();
        var logger = new Logger(db);

        // The stored message joins the outer and inner exception messages with CRLF. With no
        // Source set, the calling member's name is recorded.
        logger.LogError(new InvalidOperationException("boom", new Exception("inner")));
        logger.LogMessage(LogEntryErrorLevel.Warning, "careful");
        ((Microsoft.Extensions.Logging.ILogger)logger).LogDebug("debug {Value}", 7);
        ((Microsoft.Extensions.Logging.ILogger)logger).LogCritical("down");

        var rows = db.Set<ErrorLogEntry>().ToList();
        Assert.Equal(4, rows.Count);
        Assert.Contains(rows, r => r.ErrorLevel == "Error" && r.Message == "boom\r\ninner" && r.Source == nameof(LoggerWritesOneRowPerCall));
        Assert.Contains(rows, r => r.ErrorLevel == "Warning" && r.Message == "careful" && r.Batch == null);
        Assert.Contains(rows, r => r.ErrorLevel == "Debug" && r.Message == "debug 7");
        Assert.Contains(rows, r => r.ErrorLevel == "Error" && r.Message == "down");
    }

    [Fact]
    public void ScopeGivesBatchEntriesOneBatchAndRestoresIt()
    {
        using var db = TestDb.Create();
        var logger = new Logger(db) { Source = "job" };

        // The scope gives batch entries inside it one shared Batch id. After disposal, batch
        // entries get a null Batch again.
        using (((Microsoft.Extensions.Logging.ILogger)logger).BeginScope("run"))
        {
            logger.LogMessageBatch(LogEntryErrorLevel.JobRun, "one");
            logger.LogErrorBatch(new Exception("two"));
        }
        logger.LogMessageBatch(LogEntryErrorLevel.Information, "after");

        var rows = db.Set<ErrorLogEntry>().ToList();
        var batch = rows.Single(r => r.Message == "one").Batch;
        Assert.NotNull(batch);
        Assert.Equal(batch, rows.Single(r => r.Message == "two").Batch);
        Assert.Null(rows.Single(r => r.Message == "after").Batch);
        Assert.All(rows, r => Assert.Equal("job", r.Source));
    }

    [Fact]
    public void FailingWriteIsSwallowed()
    {
        var db = TestDb.Create();
        db.Dispose();
        // The disposed context makes the write fail, and the test passes only if LogError does not
        // throw.
        new Logger(db).LogError("lost");
    }

    private static List<ErrorLogEntry> LogThroughProvider(Action<ILoggingBuilder> addLogger)
    {
        // One connection is shared by every scope, because an in-memory SQLite database lasts only
        // while its connection stays open.
        var connection = TestDb.OpenConnection();
        var services = new ServiceCollection();
        services.AddDbContext<TestDb>(o => o.UseSqlite(connection));
        // Maps the logger's context interface onto the scoped TestDb so the provider can resolve
        // where to write.
        services.AddScoped<IErrorLogDbContext<Guid>>(sp => sp.GetRequiredService<TestDb>());
        services.AddLogging(addLogger);
        using var provider = services.BuildServiceProvider();
        using (var scope = provider.CreateScope())
            scope.ServiceProvider.GetRequiredService<TestDb>().Database.EnsureCreated();

        var factory = provider.GetRequiredService<ILoggerFactory>();
        // The four calls cover an included category at two levels, an EF Core category and an
        // unrelated namespace, so each test's settings decide which rows appear.
        factory.CreateLogger("Talrenia.Tests.Included").LogWarning("included warning");
        factory.CreateLogger("Talrenia.Tests.Included").LogInformation("included information");
        factory.CreateLogger("Microsoft.EntityFrameworkCore.Database.Command").LogError("ef");
        factory.CreateLogger("Other.Namespace").LogError("other");

        using (var scope = provider.CreateScope())
            return scope.ServiceProvider.GetRequiredService<TestDb>().Set<ErrorLogEntry>().ToList();
    }

    [Fact]
    public void ProviderWritesIncludedCategoriesOnly()
    {
        // With defaults, the included category's warning and information entries are written, and
        // the EF Core and Other.Namespace entries are not.
        var rows = LogThroughProvider(b => b.AddTalreniaDbLogger<Guid>());
        Assert.Equal(new[] { "included warning", "included information" }, rows.Select(r => r.Message).ToArray());
        Assert.Equal("Talrenia.Tests.Included", rows[0].Source);
    }

    [Fact]
    public void ProviderHonoursDefaultSourceAndMinimumLevel()
    {
        var rows = LogThroughProvider(b => b.AddTalreniaDbLogger<Guid>("web", LogLevel.Warning));
        var row = Assert.Single(rows);
        Assert.Equal("included warning", row.Message);
        Assert.Equal("web", row.Source);
        Assert.Equal("Warning", row.ErrorLevel);
    }

    [Fact]
    public void ProviderHonoursConfigurationSectionAndFilter()
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Db:IncludedNamespaces:0"] = "Other.*",
            ["Db:ExcludedNamespaces:0"] = "Talrenia.Tests.*",
        }).Build();
        var rows = LogThroughProvider(b => b.AddTalreniaDbLogger<Guid>(configuration.GetSection("Db")));
        Assert.Equal("other", Assert.Single(rows).Message);

        // The filter admits only the EF Core category, yet no rows are written, so that category
        // stays excluded even when the filter accepts it.
        rows = LogThroughProvider(b => b.AddTalreniaDbLogger<Guid>(o => o.Filter = (category, _) => category.StartsWith("Microsoft")));
        Assert.Empty(rows);
    }
}
