/*
 * Turns foreign-key conflict error text into structured data. It extracts the statement kind,
 * constraint, database, schema, table and optional column, then looks up the matching TableInfo.
 * The table list comes from ConfigureTableInfos and is empty until that is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Talrenia.Common.Helpers;

namespace Talrenia.Common.Validation
{
    public class SqlForeignKeyExceptionData
    {
        public string Statement { get; init; } = "";
        public string Constraint { get; init; } = "";
        public string Database { get; init; } = "";
        public string Schema { get; init; } = "";
        public string Table { get; init; } = "";
        public string? Column { get; init; }
        public TableInfo? TableInfo { get; init; }
    }

    public class SqlExceptionParser
    {
        /// <summary>
        /// The schema group excludes dots and the table group does not, so "dbo.Order.Lines" splits
        /// into schema "dbo" and table "Order.Lines". The column clause is optional, and quoting
        /// and spacing must match exactly.
        /// </summary>
        private static readonly Regex ForeignKeyRegex = new Regex(
            "The (?<statement>INSERT|UPDATE|DELETE) statement conflicted with the (?:FOREIGN KEY|REFERENCE|FOREIGN KEY SAME TABLE|SAME TABLE REFERENCE) constraint \"(?<constraint>[^\"]+)\"\\. " +
            "The conflict occurred in database \"(?<database>[^\"]+)\", table \"(?<schema>[^\".]+)\\.(?<table>[^\"]+)\"(?:, column '(?<column>[^']+)')?",
            RegexOptions.Compiled);

        /// <summary>
        /// Starts empty, so Parse still works before configuration and simply leaves TableInfo
        /// null.
        /// </summary>
        private IReadOnlyList<TableInfo> tableInfos = Array.Empty<TableInfo>();

        public void ConfigureTableInfos(IReadOnlyList<TableInfo> tableInfos)
        {
            // Keeps the caller's list reference, so later changes to that list affect lookups.
            this.tableInfos = tableInfos;
        }

        public bool Parse(string message, out SqlForeignKeyExceptionData? result)
        {
            // The pattern is not anchored, so the sentence may sit anywhere inside a longer
            // message.
            var match = ForeignKeyRegex.Match(message);
            if (!match.Success)
            {
                result = null;
                return false;
            }

            string database = match.Groups["database"].Value;
            string schema = match.Groups["schema"].Value;
            string table = match.Groups["table"].Value;
            result = new SqlForeignKeyExceptionData
            {
                Statement = match.Groups["statement"].Value,
                Constraint = match.Groups["constraint"].Value,
                Database = database,
                Schema = schema,
                Table = table,
                Column = match.Groups["column"].Success ? match.Groups["column"].Value : null,
                TableInfo = tableInfos.FirstOrDefault(t =>
                    string.Equals(t.Database, database, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(t.Schema, schema, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(t.Name, table, StringComparison.OrdinalIgnoreCase))
            };
            return true;
        }
    }
}
