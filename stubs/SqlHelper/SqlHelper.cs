// Stand-in for SQL Server: Microsoft's Data Access Application Block (SqlHelper) is not served by any registry here and
// SQL Server cannot be had on these machines. This class offers the SqlHelper members that Data.MainObject calls and runs
// them on a SQLite database file (Microsoft.Data.Sqlite) named by the connection string's "Data Source". It rewrites the
// T-SQL of the project's SQL that SQLite does not take, and gives result columns the types SQL Server would give them.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Microsoft.ApplicationBlocks.Data
{
    public static class SqlHelper
    {
        /// <summary>
        /// The commandType argument is never read: commandText always runs as SQL text on SQLite
        /// after Translate, unlike the Data Access Application Block's SqlHelper, which runs
        /// commandText as a stored procedure name when commandType is StoredProcedure.
        /// </summary>
        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using var connection = Open(connectionString);
            using var command = CreateCommand(connection, commandText, commandParameters, out Dictionary<string, string> castTypes);
            using var reader = command.ExecuteReader();
            var dataSet = new DataSet();
            Dictionary<string, string> schemaTypes = null;
            do
            {
                if (reader.FieldCount == 0)
                {
                    continue;
                }
                var rows = new List<object[]>();
                string[] declared = new string[reader.FieldCount];
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    for (int i = 0; i < values.Length; i++)
                    {
                        if (declared[i] == null && values[i] != DBNull.Value)
                        {
                            declared[i] = reader.GetDataTypeName(i);
                        }
                    }
                    rows.Add(values);
                }
                var table = new DataTable(dataSet.Tables.Count == 0 ? "Table" : "Table" + dataSet.Tables.Count);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string name = reader.GetName(i);
                    string sqlType = declared[i] ?? SafeDataTypeName(reader, i);
                    if (declared[i] == null && IsStorageType(sqlType))
                    {
                        sqlType = "TEXT";
                    }
                    if (IsStorageType(sqlType))
                    {
                        schemaTypes ??= LoadSchemaTypes(connection);
                        if (castTypes.TryGetValue(name, out string castType) || schemaTypes.TryGetValue(name, out castType))
                        {
                            sqlType = castType;
                        }
                        else if (sqlType == "INTEGER" && rows.Any(r => r[i] is long l && (l > int.MaxValue || l < int.MinValue)))
                        {
                            sqlType = "bigint";
                        }
                    }
                    string columnName = name;
                    for (int n = 1; table.Columns.Contains(columnName); n++)
                    {
                        columnName = name + n;
                    }
                    table.Columns.Add(columnName, ClrType(sqlType));
                }
                foreach (object[] values in rows)
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        values[i] = ConvertValue(values[i], table.Columns[i].DataType);
                    }
                    table.Rows.Add(values);
                }
                table.AcceptChanges();
                dataSet.Tables.Add(table);
            }
            while (reader.NextResult());
            return dataSet;
        }

        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using var connection = Open(connectionString);
            using var command = CreateCommand(connection, commandText, commandParameters, out _);
            return command.ExecuteNonQuery();
        }

        public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using var connection = Open(connectionString);
            using var command = CreateCommand(connection, commandText, commandParameters, out _);
            return command.ExecuteScalar();
        }

        private static SqliteConnection Open(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            // Only the Data Source key of the connection string is used, and every other key, such
            // as credentials or Initial Catalog, is dropped, while SqlConnection honours them.
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = builder["Data Source"].ToString() }.ToString());
            connection.Open();
            return connection;
        }

        private static SqliteCommand CreateCommand(SqliteConnection connection, string commandText, SqlParameter[] parameters, out Dictionary<string, string> castTypes)
        {
            var command = connection.CreateCommand();
            command.CommandText = Translate(commandText, out castTypes);
            foreach (SqlParameter parameter in parameters ?? Array.Empty<SqlParameter>())
            {
                string name = parameter.ParameterName.StartsWith("@") ? parameter.ParameterName : "@" + parameter.ParameterName;
                // Only each parameter's name and value reach the command; Direction, SqlDbType and
                // Size are ignored, so output parameters keep their input values after the call,
                // unlike SqlClient, which writes output values back into the SqlParameter objects.
                command.Parameters.AddWithValue(name, ToSqlite(parameter.Value));
            }
            return command;
        }

        private static object ToSqlite(object value)
        {
            switch (value)
            {
                case null: return DBNull.Value;
                case DateTime d: return d.ToString(d.Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                case bool b: return b ? 1 : 0;
                case Guid g: return g.ToString();
                case TimeSpan t: return t.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
                // Decimals are sent as double, so digits beyond double precision are lost, while
                // SqlClient sends them as decimal.
                case decimal m: return (double)m;
                case Enum e: return Convert.ToInt32(e);
                default: return value;
            }
        }

        private static string SafeDataTypeName(SqliteDataReader reader, int ordinal)
        {
            try
            {
                return reader.GetDataTypeName(ordinal);
            }
            catch (InvalidOperationException)
            {
                return "TEXT";
            }
        }

        private static bool IsStorageType(string sqlType) => sqlType is "INTEGER" or "REAL" or "TEXT" or "BLOB" or "NULL" or "";

        private static Dictionary<string, string> LoadSchemaTypes(SqliteConnection connection)
        {
            var types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var conflicting = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT p.name, p.type FROM sqlite_master m, pragma_table_info(m.name) p WHERE m.type = 'table'";
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                string name = reader.GetString(0), type = BaseType(reader.GetString(1));
                if (types.TryGetValue(name, out string known) && known != type)
                {
                    conflicting.Add(name);
                }
                types[name] = type;
            }
            foreach (string name in conflicting)
            {
                types.Remove(name);
            }
            return types;
        }

        private static string BaseType(string sqlType)
        {
            int paren = sqlType.IndexOf('(');
            return (paren < 0 ? sqlType : sqlType.Substring(0, paren)).Trim().ToLowerInvariant();
        }

        private static Type ClrType(string sqlType)
        {
            switch (BaseType(sqlType ?? ""))
            {
                case "datetime": case "date": case "datetime2": case "smalldatetime": return typeof(DateTime);
                case "bit": return typeof(bool);
                case "int": case "smallint": case "tinyint": case "integer": return typeof(int);
                case "bigint": return typeof(long);
                case "float": return typeof(double);
                case "real": return sqlType == "REAL" ? typeof(double) : typeof(float);
                case "decimal": case "numeric": case "money": return typeof(decimal);
                case "uniqueidentifier": return typeof(Guid);
                case "time": return typeof(TimeSpan);
                case "varbinary": case "binary": case "image": case "blob": return typeof(byte[]);
                default: return typeof(string);
            }
        }

        private static object ConvertValue(object value, Type type)
        {
            if (value == null || value == DBNull.Value || value.GetType() == type)
            {
                return value ?? DBNull.Value;
            }
            string text = value is string s ? s.Trim() : Convert.ToString(value, CultureInfo.InvariantCulture);
            if (type == typeof(string))
            {
                return text;
            }
            if (type == typeof(DateTime))
            {
                return text.Length == 0 ? new DateTime(1900, 1, 1) : DateTime.Parse(text, CultureInfo.InvariantCulture);
            }
            if (type == typeof(bool))
            {
                return value is long l ? l != 0 : text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
            if (type == typeof(Guid))
            {
                return Guid.Parse(text);
            }
            if (type == typeof(TimeSpan))
            {
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            }
            if (type == typeof(byte[]))
            {
                return Encoding.UTF8.GetBytes(text);
            }
            if (text.Length == 0)
            {
                return Convert.ChangeType(0, type, CultureInfo.InvariantCulture);
            }
            if (type == typeof(int) || type == typeof(long))
            {
                return Convert.ChangeType(Math.Round(Convert.ToDouble(value, CultureInfo.InvariantCulture)), type, CultureInfo.InvariantCulture);
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        // ---- T-SQL to SQLite ----

        private static readonly Dictionary<string, string> DateParts = new(StringComparer.OrdinalIgnoreCase)
        {
            ["year"] = "%Y", ["yyyy"] = "%Y", ["yy"] = "%Y", ["month"] = "%m", ["mm"] = "%m", ["m"] = "%m", ["day"] = "%d", ["dd"] = "%d", ["d"] = "%d",
            ["hour"] = "%H", ["hh"] = "%H", ["minute"] = "%M", ["mi"] = "%M", ["n"] = "%M", ["second"] = "%S", ["ss"] = "%S", ["s"] = "%S",
            ["weekday"] = "%w", ["dw"] = "%w", ["dayofyear"] = "%j", ["dy"] = "%j", ["y"] = "%j",
        };

        /// <summary>
        /// Only the T-SQL forms handled below are rewritten; any other T-SQL reaches SQLite as
        /// written.
        /// </summary>
        private static string Translate(string sql, out Dictionary<string, string> castTypes)
        {
            castTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            sql = Regex.Replace(sql, @"\bSET\s+DATEFORMAT\s+\w+\s*;?", " ", RegexOptions.IgnoreCase);
            sql = ReplaceOutsideStrings(sql, @"\bISNULL\s*\(", _ => "IFNULL(");
            sql = ReplaceOutsideStrings(sql, @"(=|<>)\s*'(true|false)'", m => m.Groups[1].Value + (m.Groups[2].Value.Equals("true", StringComparison.OrdinalIgnoreCase) ? " 1" : " 0"));
            sql = ReplaceOutsideStrings(sql, @"(?<='\s*)\+|\+(?=\s*')", _ => "||");
            sql = TranslateDatePart(sql);
            sql = TranslateSelectAliases(sql, castTypes);
            sql = TranslateUpdateFrom(sql);
            return sql;
        }

        // Applies a regex replacement to the matches that start outside string literals.
        private static string ReplaceOutsideStrings(string sql, string pattern, MatchEvaluator evaluator)
        {
            List<(int, int)> literals = Literals(sql);
            return Regex.Replace(sql, pattern, m => literals.Any(l => m.Index >= l.Item1 && m.Index < l.Item2) ? m.Value : evaluator(m), RegexOptions.IgnoreCase);
        }

        // The (start, end) spans of the string literals, the quotes included.
        private static List<(int, int)> Literals(string sql)
        {
            var spans = new List<(int, int)>();
            for (int i = 0; i < sql.Length; i++)
            {
                if (sql[i] != '\'')
                {
                    continue;
                }
                int j = i + 1;
                while (j < sql.Length && !(sql[j] == '\'' && (j + 1 >= sql.Length || sql[j + 1] != '\'')))
                {
                    j += sql[j] == '\'' ? 2 : 1;
                }
                spans.Add((i, Math.Min(j + 1, sql.Length)));
                i = j;
            }
            return spans;
        }

        // A mask of the text where string literals are blanked, so that keywords and parentheses can be searched safely.
        private static string Mask(string sql)
        {
            char[] chars = sql.ToCharArray();
            foreach ((int from, int to) in Literals(sql))
            {
                for (int i = from + 1; i < to - 1; i++)
                {
                    chars[i] = ' ';
                }
            }
            return new string(chars);
        }

        private static int ClosingParen(string mask, int open)
        {
            int depth = 0;
            for (int i = open; i < mask.Length; i++)
            {
                if (mask[i] == '(') depth++;
                else if (mask[i] == ')' && --depth == 0) return i;
            }
            return -1;
        }

        private static string TranslateDatePart(string sql)
        {
            while (true)
            {
                Match m = Regex.Match(Mask(sql), @"\bDATEPART\s*\(\s*(\w+)\s*,", RegexOptions.IgnoreCase);
                if (!m.Success)
                {
                    return sql;
                }
                int open = Mask(sql).IndexOf('(', m.Index);
                int close = ClosingParen(Mask(sql), open);
                string argument = sql.Substring(m.Index + m.Length, close - m.Index - m.Length);
                // A date part missing from DateParts falls back to the year, where SQL Server
                // rejects an unknown date part; weekday also differs, since strftime %w counts
                // Sunday as 0 through Saturday as 6, while DATEPART(weekday) returns 1 to 7.
                string format = DateParts.TryGetValue(m.Groups[1].Value, out string f) ? f : "%Y";
                sql = sql.Substring(0, m.Index) + "CAST(strftime('" + format + "', " + argument + ") AS INTEGER)" + sql.Substring(close + 1);
            }
        }

        private static readonly Regex FromKeyword = new Regex(@"\GFROM\b", RegexOptions.IgnoreCase);

        // T-SQL "SELECT alias = expression" becomes "expression AS alias"; an item "CAST(x AS type) AS alias" records the type.
        private static string TranslateSelectAliases(string sql, Dictionary<string, string> castTypes)
        {
            string mask = Mask(sql);
            var select = Regex.Match(mask, @"\bSELECT\b", RegexOptions.IgnoreCase);
            var output = new StringBuilder();
            int copied = 0;
            for (; select.Success; select = select.NextMatch())
            {
                int start = select.Index + select.Length, depth = 0, itemStart = start, end = -1;
                var items = new List<(int, int)>();
                for (int i = start; i < mask.Length && end < 0; i++)
                {
                    if (mask[i] == '(') depth++;
                    else if (mask[i] == ')') { if (--depth < 0) end = i; }
                    else if (depth == 0 && mask[i] == ',') { items.Add((itemStart, i)); itemStart = i + 1; }
                    else if (depth == 0 && FromKeyword.IsMatch(mask, i) && !char.IsLetterOrDigit(mask[i - 1])) end = i;
                }
                if (end < 0)
                {
                    end = mask.Length;
                }
                items.Add((itemStart, end));
                foreach ((int from, int to) in items.Where(item => item.Item1 >= copied))
                {
                    string item = sql.Substring(from, to - from);
                    var assign = Regex.Match(Mask(item), @"^\s*\[?(\w+)\]?\s*=(?!=)", RegexOptions.IgnoreCase);
                    string alias = null, expression = item;
                    if (assign.Success)
                    {
                        alias = assign.Groups[1].Value;
                        expression = item.Substring(assign.Length);
                        output.Append(sql, copied, from - copied).Append(' ').Append(expression.Trim()).Append(" AS ").Append(alias).Append(' ');
                        copied = to;
                    }
                    else
                    {
                        var named = Regex.Match(item, @"\bAS\s+\[?'?(\w+)'?\]?\s*$", RegexOptions.IgnoreCase);
                        if (named.Success)
                        {
                            alias = named.Groups[1].Value;
                            expression = item.Substring(0, named.Index);
                        }
                    }
                    var cast = Regex.Match(Mask(expression), @"\bAS\s+(\w+)\s*\)\s*(END\s*)?$", RegexOptions.IgnoreCase);
                    if (alias != null && cast.Success && Regex.IsMatch(expression, @"^\s*(CAST|CASE)\b", RegexOptions.IgnoreCase))
                    {
                        castTypes[alias] = cast.Groups[1].Value.ToLowerInvariant();
                    }
                }
            }
            output.Append(sql, copied, sql.Length - copied);
            return output.ToString();
        }

        // T-SQL "UPDATE alias SET alias.col = ... FROM t1 JOIN t2 alias ... WHERE ..." becomes an UPDATE of the table on its rowids.
        private static string TranslateUpdateFrom(string sql)
        {
            string mask = Mask(sql);
            var m = Regex.Match(mask, @"\bUPDATE\s+(\w+)\s+SET\b([^;]*?)\bFROM\b(.*?)(;|$)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success || m.Groups[2].Value.Count(c => c == '(') != m.Groups[2].Value.Count(c => c == ')'))
            {
                return sql;
            }
            string alias = m.Groups[1].Value;
            string from = sql.Substring(m.Groups[3].Index, m.Groups[3].Length);
            var table = Regex.Match(Mask(from), @"(\w+)\s+(?:AS\s+)?" + alias + @"\b", RegexOptions.IgnoreCase);
            string tableName = table.Success && !Regex.IsMatch(table.Groups[1].Value, @"^(JOIN|FROM|ON|AND)$", RegexOptions.IgnoreCase) ? table.Groups[1].Value : alias;
            string set = Regex.Replace(sql.Substring(m.Groups[2].Index, m.Groups[2].Length), @"\b" + alias + @"\.(\w+)\s*=", "$1 =");
            string update = "UPDATE " + tableName + " SET" + set + " WHERE rowid IN (SELECT " + alias + ".rowid FROM" + from + ")";
            return sql.Substring(0, m.Index) + update + sql.Substring(m.Groups[3].Index + m.Groups[3].Length);
        }
    }
}
