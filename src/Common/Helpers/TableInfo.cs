/*
 * Immutable record for one mapped table: its CLR type, database, name, schema and display name.
 */
namespace Talrenia.Common.Helpers;

public record TableInfo(Type ClrType, string Database, string Name, string Schema, string DisplayName);
