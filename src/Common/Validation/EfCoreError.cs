/*
 * Exposes a process-wide SQL exception parser for EF Core update failures, configured with table
 * information.
 */
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Talrenia.Common.Helpers;

namespace Talrenia.Common.Validation
{
    public class EfCoreExceptionParserOptions
    {
        public IReadOnlyList<TableInfo>?  TableInfo { get; set; }
    }
        
    public class EfCoreExceptionParser
    {
        static public SqlExceptionParser Parser { get; set; } = new SqlExceptionParser();

        static public void Configure(EfCoreExceptionParserOptions options)
        {
            // Without table infos, the parser keeps its current configuration.
            if (options.TableInfo != null)
            {
                Parser.ConfigureTableInfos(options.TableInfo);
            }
        }
        
        
        static public bool Parse(DbUpdateException exception, out SqlForeignKeyExceptionData? result)
        {
            // Prefers the inner exception's message when there is one, and falls back to the outer
            // message.
            string message = exception.InnerException?.Message ?? exception.Message;

            return Parser.Parse(message, out result);
        }
    }
}
