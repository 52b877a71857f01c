using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Talrenia.Common.Helpers
{
    /// <summary>
    /// Провайдер для логирования в базу данных
    /// </summary>
    public class LoggerProvider<TKey> : ILoggerProvider where TKey : struct, IEquatable<TKey>
    {
        private readonly ConcurrentDictionary<string, Logger<TKey>> loggers = new ConcurrentDictionary<string, Logger<TKey>>();
        private readonly IServiceScopeFactory serviceScopeFactory;
        private readonly LoggerProviderOptions options;
        private readonly string startupAssemblyNamespace;
        private bool disposed;

        public LoggerProvider(IServiceScopeFactory serviceScopeFactory,IOptions<LoggerProviderOptions> options)
        {
            this.serviceScopeFactory = serviceScopeFactory;
            // Options are read once here, so changes made after the provider is built are not
            // seen.
            this.options = options.Value;
            
            // The entry assembly can be null under some hosts. The startup namespace then stays
            // null and only "Talrenia.*" is included by default.
            var assembly = Assembly.GetEntryAssembly();
            if (assembly != null)
            {
                // The first type named "Program" or "Startup" decides the namespace. A top-level
                // Program lives in the global namespace, so Namespace is null and no extra pattern
                // is added.
                var startupType = assembly.GetTypes()
                    .FirstOrDefault(t => t.Name == "Program" || t.Name == "Startup");
                startupAssemblyNamespace = startupType?.Namespace;
            }
        }

        public Microsoft.Extensions.Logging.ILogger CreateLogger(string categoryName)
        {
            // Once Dispose has run, no new loggers are handed out.
            if (disposed) throw new ObjectDisposedException(nameof(LoggerProvider<TKey>));

            if (!ShouldIncludeCategory(categoryName))
            {
                // Filtered categories get a fresh, uncached NullLogger each call. Because
                // IsEnabled returns false, callers skip formatting entirely.
                return new NullLogger();
            }

            // One logger is cached per category name, compared ordinally and case-sensitively.
            // Under concurrent first calls the factory may run more than once, but only one
            // instance is stored and returned. A non-null DefaultSource replaces the category as
            // Source for every logger.
            return loggers.GetOrAdd(categoryName, name => 
                new Logger<TKey>(serviceScopeFactory) 
                { 
                    Source = options.DefaultSource ?? categoryName,
                    MinimumLevel = options.MinimumLevel
                });
        }

        private bool ShouldIncludeCategory(string categoryName)
        {
            // Всегда исключаем логи EntityFramework
            if (categoryName.StartsWith("Microsoft.EntityFrameworkCore"))
                return false;

            // Если задан пользовательский фильтр, используем его
            if (options.Filter != null)
            {
                // A custom Filter replaces every namespace rule below, but the Entity Framework
                // check above still runs first, so it cannot let those categories back in. It
                // receives the configured MinimumLevel, not the level of a message, because
                // categories are decided once, when the logger is created.
                return options.Filter(categoryName, options.MinimumLevel);
            }

            // Проверяем, находится ли категория в списке исключений
            var defaultExcludedNamespaces = GetDefaultExcludedNamespaces();
            // Exclusions are checked before inclusions, so an excluded pattern always wins. For
            // example, "Microsoft.AspNetCore.Mvc.Infrastructure" is dropped even if
            // IncludedNamespaces holds "Microsoft.*".
            var allExcludedNamespaces = defaultExcludedNamespaces.Concat(options.ExcludedNamespaces);
            
            if (IsMatchingPattern(categoryName, allExcludedNamespaces))
            {
                return false;
            }

            // Собираем разрешенные пространства имен
            var defaultIncludedNamespaces = GetDefaultIncludedNamespaces();
            var allIncludedNamespaces = defaultIncludedNamespaces.Concat(options.IncludedNamespaces);

            // Если список включений пуст, разрешаем все (кроме исключений)
            if (!allIncludedNamespaces.Any())
            {
                return true; 
            }

            // With only the defaults, "Talrenia.Orders.Service" passes and
            // "System.Net.Http.HttpClient" is dropped.
            return IsMatchingPattern(categoryName, allIncludedNamespaces);
        }

        private string[] GetDefaultIncludedNamespaces()
        {
            var namespaces = new List<string> { "Talrenia.*" };
            
            // Setting IncludeStartupAssemblyNamespace to false leaves "Talrenia.*" as the only
            // default inclusion.
            if (options.IncludeStartupAssemblyNamespace && !string.IsNullOrEmpty(startupAssemblyNamespace))
            {
                // A namespace "Shop" becomes "Shop.*", which matches "Shop.Controllers" but not a
                // category named exactly "Shop".
                namespaces.Add($"{startupAssemblyNamespace}.*");
            }
            
            return namespaces.ToArray();
        }

        private string[] GetDefaultExcludedNamespaces()
        {
            return new[]
            {
                "Microsoft.EntityFrameworkCore.*",
                "Microsoft.AspNetCore.Hosting.*",
                "Microsoft.AspNetCore.Mvc.*",
                "Microsoft.Extensions.Hosting.*"
            };
        }

        /// <summary>
        /// Проверяет, соответствует ли имя категории хотя бы одному из шаблонов
        /// </summary>
        private bool IsMatchingPattern(string categoryName, IEnumerable<string> patterns)
        {
            return patterns.Any(pattern => IsMatch(categoryName, pattern));
        }

        /// <summary>
        /// Проверяет, соответствует ли имя категории конкретному шаблону
        /// </summary>
        private bool IsMatch(string categoryName, string pattern)
        {
            // Если шаблон заканчивается на *, то проверяем префикс
            if (pattern.EndsWith("*"))
            {
                // "Talrenia.*" becomes the prefix "Talrenia.", so "Talrenia.Orders" matches but
                // "Talrenia" and "TalreniaX" do not. A bare "*" gives an empty prefix and matches
                // every category. A '*' anywhere but at the end is compared literally.
                string prefix = pattern.Substring(0, pattern.Length - 1);
                return categoryName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
            }
            // Иначе проверяем точное соответствие
            return string.Equals(categoryName, pattern, StringComparison.OrdinalIgnoreCase);
        }

        public void Dispose()
        {
            if (!disposed)
            {
                // Only cached loggers that implement IDisposable are disposed. The disposed flag
                // makes repeated calls a no-op.
                foreach (var logger in loggers.Values)
                {
                    if (logger is IDisposable disposableLogger)
                    {
                        disposableLogger.Dispose();
                    }
                }
                loggers.Clear();
                disposed = true;
            }
        }

        /// <summary>
        /// Логгер, который ничего не делает
        /// </summary>
        private class NullLogger : Microsoft.Extensions.Logging.ILogger
        {
            /// <summary>
            /// A null scope is allowed, because a using statement on null does nothing.
            /// </summary>
            public IDisposable BeginScope<TState>(TState state) => null;
            
            public bool IsEnabled(LogLevel logLevel) => false;
            
            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state,
                Exception exception, Func<TState, Exception, string> formatter)
            {
                // Ничего не делаем
            }
        }
    }

    /// <summary>
    /// Методы расширения для настройки DB логгера
    /// </summary>
    public static class LoggerProviderExtensions
    {
        /// <summary>
        /// Добавляет провайдер логгера TalreniaDbLogger в систему Microsoft.Extensions.Logging
        /// </summary>
        /// <typeparam name="TKey">Тип первичного ключа в базе данных</typeparam>
        /// <param name="builder">Построитель логирования</param>
        /// <returns>Построитель логирования для дальнейшей настройки</returns>
        public static ILoggingBuilder AddTalreniaDbLogger<TKey>(this ILoggingBuilder builder)
            where TKey : struct, IEquatable<TKey>
        {
            return AddTalreniaDbLogger<TKey>(builder, _ => { });
        }

        /// <summary>
        /// Добавляет провайдер логгера TalreniaDbLogger с настройкой параметров
        /// </summary>
        /// <typeparam name="TKey">Тип первичного ключа в базе данных</typeparam>
        /// <param name="builder">Построитель логирования</param>
        /// <param name="configure">Действие для настройки параметров логгера</param>
        /// <returns>Построитель логирования для дальнейшей настройки</returns>
        public static ILoggingBuilder AddTalreniaDbLogger<TKey>(
            this ILoggingBuilder builder, 
            Action<LoggerProviderOptions> configure)
            where TKey : struct, IEquatable<TKey>
        {
            // Each Configure call adds one more action, and the actions run in registration order
            // on the same options instance.
            builder.Services.Configure(configure);
            builder.Services.AddSingleton<ILoggerProvider, LoggerProvider<TKey>>();
            
            return builder;
        }

        /// <summary>
        /// Добавляет провайдер логгера TalreniaDbLogger с установкой источника по умолчанию
        /// </summary>
        /// <typeparam name="TKey">Тип первичного ключа в базе данных</typeparam>
        /// <param name="builder">Построитель логирования</param>
        /// <param name="defaultSource">Источник логов по умолчанию</param>
        /// <returns>Построитель логирования для дальнейшей настройки</returns>
        public static ILoggingBuilder AddTalreniaDbLogger<TKey>(
            this ILoggingBuilder builder,
            string defaultSource)
            where TKey : struct, IEquatable<TKey>
        {
            return builder.AddTalreniaDbLogger<TKey>(options => 
            {
                options.DefaultSource = defaultSource;
            });
        }

        /// <summary>
        /// Добавляет провайдер логгера TalreniaDbLogger с настройкой минимального уровня логирования
        /// </summary>
        /// <typeparam name="TKey">Тип первичного ключа в базе данных</typeparam>
        /// <param name="builder">Построитель логирования</param>
        /// <param name="minimumLevel">Минимальный уровень логирования</param>
        /// <returns>Построитель логирования для дальнейшей настройки</returns>
        public static ILoggingBuilder AddTalreniaDbLogger<TKey>(
            this ILoggingBuilder builder,
            LogLevel minimumLevel)
            where TKey : struct, IEquatable<TKey>
        {
            return builder.AddTalreniaDbLogger<TKey>(options => 
            {
                options.MinimumLevel = minimumLevel;
            });
        }

        /// <summary>
        /// Добавляет провайдер логгера TalreniaDbLogger с установкой источника по умолчанию и минимального уровня логирования
        /// </summary>
        /// <typeparam name="TKey">Тип первичного ключа в базе данных</typeparam>
        /// <param name="builder">Построитель логирования</param>
        /// <param name="defaultSource">Источник логов по умолчанию</param>
        /// <param name="minimumLevel">Минимальный уровень логирования</param>
        /// <returns>Построитель логирования для дальнейшей настройки</returns>
        public static ILoggingBuilder AddTalreniaDbLogger<TKey>(
            this ILoggingBuilder builder,
            string defaultSource,
            LogLevel minimumLevel)
            where TKey : struct, IEquatable<TKey>
        {
            return builder.AddTalreniaDbLogger<TKey>(options => 
            {
                options.DefaultSource = defaultSource;
                options.MinimumLevel = minimumLevel;
            });
        }

        /// <summary>
        /// Добавляет провайдер логгера TalreniaDbLogger с конфигурацией из секции конфигурации
        /// </summary>
        /// <typeparam name="TKey">Тип первичного ключа в базе данных</typeparam>
        /// <param name="builder">Построитель логирования</param>
        /// <param name="configurationSection">Секция конфигурации для TalreniaDbLogger</param>
        /// <returns>Построитель логирования для дальнейшей настройки</returns>
        public static ILoggingBuilder AddTalreniaDbLogger<TKey>(
            this ILoggingBuilder builder,
            Microsoft.Extensions.Configuration.IConfigurationSection configurationSection)
            where TKey : struct, IEquatable<TKey>
        {
            return builder.AddTalreniaDbLogger<TKey>(options => 
            {
                // Bind sets only the keys present in the section, and the other properties keep
                // their initializer defaults. Filter is a delegate and cannot come from
                // configuration.
                configurationSection.Bind(options);
            });
        }
        /// <summary>
        /// Добавляет провайдер логгера TalreniaDbLogger с настройками по умолчанию, 
        /// включая фильтрацию namespaces (Talrenia.*, startup assembly)
        /// </summary>
        /// <typeparam name="TKey">Тип первичного ключа в базе данных</typeparam>
        /// <param name="builder">Построитель логирования</param>
        /// <returns>Построитель логирования для дальнейшей настройки</returns>
        public static ILoggingBuilder AddTalreniaDbLoggerWithDefaults<TKey>(this ILoggingBuilder builder)
            where TKey : struct, IEquatable<TKey>
        {
            return AddTalreniaDbLogger<TKey>(builder, _ => { });
        }
        /// <summary>
        /// Добавляет провайдер логгера TalreniaDbLogger с настройками по умолчанию
        /// и дополнительными настройками из конфигурации
        /// </summary>
        /// <typeparam name="TKey">Тип первичного ключа в базе данных</typeparam>
        /// <param name="builder">Построитель логирования</param>
        /// <param name="configurationSection">
        /// Секция конфигурации для дополнительных настроек. Если null, будут применены только настройки по умолчанию.
        /// </param>
        /// <returns>Построитель логирования для дальнейшей настройки</returns>
        public static ILoggingBuilder AddTalreniaDbLoggerWithDefaults<TKey>(
            this ILoggingBuilder builder,
            Microsoft.Extensions.Configuration.IConfigurationSection configurationSection)
            where TKey : struct, IEquatable<TKey>
        {
            return AddTalreniaDbLogger<TKey>(builder, options =>
            {
                // Настройки уже установлены по умолчанию в LoggerProviderOptions
                // Теперь при необходимости применяем настройки из конфигурации
                if (configurationSection != null)
                {
                    // When the section is null, the options keep the values from the
                    // LoggerProviderOptions initializers.
                    Microsoft.Extensions.Configuration.ConfigurationBinder.Bind(
                        configurationSection, options);
                }
            });
        }
    }

    /// <summary>
    /// Расширенные опции для логгера TalreniaDbLogger
    /// </summary>
    public class LoggerProviderOptions
    {
        /// <summary>
        /// Источник логов по умолчанию, если не указан явно
        /// </summary>
        public string DefaultSource { get; set; }
        
        /// <summary>
        /// Минимальный уровень логирования по умолчанию
        /// </summary>
        public LogLevel MinimumLevel { get; set; } = LogLevel.Information;
        
        /// <summary>
        /// Включение/выключение буферизации для пакетного сохранения
        /// </summary>
        public bool EnableBatching { get; set; } = true;
        
        /// <summary>
        /// Включает сборку приложения с entry point в список разрешенных namespaces для логирования
        /// По умолчанию: true
        /// </summary>
        public bool IncludeStartupAssemblyNamespace { get; set; } = true;
        
        /// <summary>
        /// Список namespaces, которые будут включены в логирование 
        /// (поддерживает шаблоны, например "Talrenia.*")
        /// </summary>
        public string[] IncludedNamespaces { get; set; } = Array.Empty<string>();
        
        /// <summary>
        /// Список namespaces, которые будут исключены из логирования
        /// </summary>
        public string[] ExcludedNamespaces { get; set; } = Array.Empty<string>();
        
        /// <summary>
        /// Пользовательские настройки по уровню логирования для определенных категорий
        /// </summary>
        public Dictionary<string, LogLevel> LogLevels { get; set; } = new Dictionary<string, LogLevel>();
        
        /// <summary>
        /// Пользовательский фильтр для определения, следует ли логировать категорию
        /// </summary>
        public Func<string, LogLevel, bool> Filter { get; set; }
    }
}
