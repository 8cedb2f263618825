// Stand-in for System.Data.OleDb with Visual FoxPro's OLE DB provider (vfpoledb), which run on
// Windows only. A database container (.dbc) is a SQLite database here, laid out by stubs/opera.
// The VFP SQL that ElreNex sends runs through Microsoft.Data.Sqlite after a translation of VFP's
// dialect, and VFP's value rules are kept: character fields are fixed-width and padded with spaces,
// comparisons ignore trailing spaces, numbers come back as decimal, logical fields as bool and a
// blank date as 30/12/1899. Only the members that ElreNex calls are here.
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public enum OleDbType
    {
        Date = 7,
        Boolean = 11,
        Decimal = 14,
        VarChar = 200
    }

    public sealed class OleDbException : DbException
    {
        internal OleDbException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public sealed class OleDbConnectionStringBuilder : DbConnectionStringBuilder
    {
        public string Provider
        {
            get => TryGetValue("Provider", out object value) ? (string)value : string.Empty;
            set => this["Provider"] = value;
        }

        public string DataSource
        {
            get => TryGetValue("Data Source", out object value) ? (string)value : string.Empty;
            set => this["Data Source"] = value;
        }
    }

    public sealed class OleDbConnection : IDisposable
    {
        private readonly string _connectionString;
        private readonly Dictionary<string, string> _padding = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public OleDbConnection(string connectionString)
        {
            _connectionString = connectionString;
        }

        internal SqliteConnection Sqlite { get; private set; }

        // SET DELETED: deleted records are hidden, as with the provider's default.
        internal bool HideDeleted { get; set; } = true;

        public void Open()
        {
            string dataSource = new OleDbConnectionStringBuilder { ConnectionString = _connectionString }.DataSource;
            string folder = Path.GetDirectoryName(dataSource);
            // The container is found whatever the letter case of its name, as on Windows.
            string file = Directory.Exists(folder)
                ? Directory.EnumerateFiles(folder).FirstOrDefault(f => Path.GetFileName(f).Equals(Path.GetFileName(dataSource), StringComparison.OrdinalIgnoreCase))
                : null;
            if (file == null)
            {
                throw new OleDbException("File " + dataSource + " does not exist.", null);
            }

            Sqlite = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Mode = SqliteOpenMode.ReadWrite, Pooling = false }.ToString());
            Sqlite.Open();
            Sqlite.CreateFunction("EMPTY", (object value) => value == null || (value is string text ? text.Trim().Length == 0 : Convert.ToDouble(value, CultureInfo.InvariantCulture) == 0));
            Sqlite.CreateFunction("SPACE", (long count) => new string(' ', (int)count));
            Sqlite.CreateFunction("STR", (double value, long length, long decimals) =>
            {
                string text = value.ToString("F" + decimals, CultureInfo.InvariantCulture);
                return text.Length > length ? new string('*', (int)length) : text.PadLeft((int)length);
            });
            Sqlite.CreateFunction("DTOS", (string date) => DateTime.Parse(date, CultureInfo.InvariantCulture).ToString("yyyyMMdd", CultureInfo.InvariantCulture));
            Sqlite.CreateFunction<bool>("INLIST", values => values.Skip(1).Any(v => string.Equals(Convert.ToString(values[0], CultureInfo.InvariantCulture)?.TrimEnd(), Convert.ToString(v, CultureInfo.InvariantCulture)?.TrimEnd(), StringComparison.Ordinal)));
        }

        public OleDbTransaction BeginTransaction()
        {
            // On a connection that was never opened, Sqlite is null and this throws
            // NullReferenceException, where OleDbConnection throws InvalidOperationException.
            return new OleDbTransaction(this, Sqlite.BeginTransaction());
        }

        // The statement that pads a table's character fields to their width and cuts its dates to
        // the day, as VFP stores them; run after each INSERT or UPDATE.
        internal string PaddingSql(string table, SqliteTransaction transaction)
        {
            if (!_padding.TryGetValue(table, out string sql))
            {
                var set = new List<string>();
                var where = new List<string>();
                using (SqliteCommand command = Sqlite.CreateCommand())
                {
                    command.Transaction = transaction;
                    command.CommandText = "SELECT name, type FROM pragma_table_info($table)";
                    command.Parameters.AddWithValue("$table", table);
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string name = reader.GetString(0);
                            Match width = Regex.Match(reader.GetString(1), @"^CHAR\((\d+)\)$", RegexOptions.IgnoreCase);
                            if (width.Success)
                            {
                                set.Add($"{name}=printf('%-{width.Groups[1].Value}.{width.Groups[1].Value}s',{name})");
                                where.Add($"length({name})<>{width.Groups[1].Value}");
                            }
                            else if (reader.GetString(1).Equals("DATE", StringComparison.OrdinalIgnoreCase))
                            {
                                set.Add($"{name}=date({name})");
                                where.Add($"{name} IS NOT date({name})");
                            }
                        }
                    }
                }
                sql = set.Count == 0 ? null : $"UPDATE {table} SET {string.Join(",", set)} WHERE {string.Join(" OR ", where)}";
                _padding[table] = sql;
            }
            return sql;
        }

        public void Dispose()
        {
            Sqlite?.Dispose();
        }
    }

    public sealed class OleDbTransaction : IDisposable
    {
        internal OleDbTransaction(OleDbConnection connection, SqliteTransaction transaction)
        {
            Connection = connection;
            Sqlite = transaction;
        }

        public OleDbConnection Connection { get; }

        internal SqliteTransaction Sqlite { get; }

        public void Commit()
        {
            Sqlite.Commit();
        }

        public void Rollback()
        {
            Sqlite.Rollback();
        }

        public void Dispose()
        {
            Sqlite.Dispose();
        }
    }

    public sealed class OleDbParameter
    {
        public OleDbParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        internal OleDbParameter(string name, int size)
        {
            ParameterName = name;
            Size = size;
        }

        public string ParameterName { get; }
        public int Size { get; }
        public object Value { get; set; }

        // The value as SQLite takes it: a VarChar cut to its size, as OLE DB does, a date as
        // yyyy-MM-dd text, a decimal as a double.
        internal object SqliteValue
        {
            get
            {
                switch (Value)
                {
                    case null:
                        return DBNull.Value;
                    case string text when Size > 0 && text.Length > Size:
                        return text.Substring(0, Size);
                    case DateTime date:
                        return date.ToString(date.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    case decimal number:
                        return (double)number;
                    default:
                        return Value;
                }
            }
        }
    }

    public sealed class OleDbParameterCollection
    {
        private readonly List<OleDbParameter> _parameters = new List<OleDbParameter>();

        internal IReadOnlyList<OleDbParameter> Items => _parameters;

        /// <summary>
        /// A name that is not in the list throws InvalidOperationException from First, where
        /// OleDbParameterCollection throws IndexOutOfRangeException.
        /// </summary>
        public OleDbParameter this[string parameterName] => _parameters.First(p => p.ParameterName == parameterName);

        public OleDbParameter Add(OleDbParameter value)
        {
            _parameters.Add(value);
            return value;
        }

        public OleDbParameter Add(string parameterName, OleDbType oleDbType)
        {
            return Add(parameterName, oleDbType, 0);
        }

        // The value's own type decides how it is passed, so the OLE DB type is not kept.
        public OleDbParameter Add(string parameterName, OleDbType oleDbType, int size)
        {
            return Add(new OleDbParameter(parameterName, size));
        }

        public void Clear()
        {
            _parameters.Clear();
        }
    }

    public sealed class OleDbCommand : IDisposable
    {
        // A token of VFP's SQL: a string, a dotted keyword (.AND.), a name, a number or an operator.
        private static readonly Regex Token = new Regex(@"'[^']*'|\.(?:AND|OR|NOT|T|F)\.|[A-Za-z_]\w*(?:\.[A-Za-z_]\w*)?|\d+(?:\.\d+)?|!=|<>|<=|>=|\S", RegexOptions.IgnoreCase);

        private readonly OleDbConnection _connection;
        private readonly OleDbTransaction _transaction;

        public OleDbCommand(string cmdText, OleDbConnection connection) : this(cmdText, connection, null)
        {
        }

        public OleDbCommand(string cmdText, OleDbConnection connection, OleDbTransaction transaction)
        {
            CommandText = cmdText;
            _connection = connection;
            _transaction = transaction;
        }

        public string CommandText { get; set; }

        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        public OleDbDataReader ExecuteReader()
        {
            // Every row is read and converted when the command runs, so the reader holds a copy
            // and leaves the connection free. OLE DB's reader fetches rows as Read is called and
            // keeps the connection busy until it is closed.
            return Run(command =>
            {
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    var names = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => VfpValue(reader, i)).ToArray());
                    }
                    return new OleDbDataReader(names, rows);
                }
            });
        }

        public object ExecuteScalar()
        {
            return Run(command =>
            {
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    return reader.Read() ? VfpValue(reader, 0) : null;
                }
            });
        }

        public int ExecuteNonQuery()
        {
            return Run(command =>
            {
                int count = command.ExecuteNonQuery();
                string[] words = CommandText.Split((char[])null, 4, StringSplitOptions.RemoveEmptyEntries);
                string table = words[0].Equals("INSERT", StringComparison.OrdinalIgnoreCase) ? words[2].Split('(')[0]
                             : words[0].Equals("UPDATE", StringComparison.OrdinalIgnoreCase) ? words[1] : null;
                string padding = table == null ? null : _connection.PaddingSql(table, command.Transaction);
                if (padding != null)
                {
                    command.CommandText = padding;
                    command.Parameters.Clear();
                    command.ExecuteNonQuery();
                }
                return count;
            });
        }

        public void Dispose()
        {
        }

        private T Run<T>(Func<SqliteCommand, T> execute)
        {
            // SET NULL OFF, SET DELETED ON and SET DELETED OFF are session settings of the provider.
            Match set = Regex.Match(CommandText, @"^\s*SET\s+(NULL|DELETED)\s+(ON|OFF)\s*$", RegexOptions.IgnoreCase);
            if (set.Success)
            {
                if (set.Groups[1].Value.Equals("DELETED", StringComparison.OrdinalIgnoreCase))
                {
                    _connection.HideDeleted = set.Groups[2].Value.Equals("ON", StringComparison.OrdinalIgnoreCase);
                }
                // Only SET DELETED changes any state here. SET NULL is accepted and ignored, while
                // the provider applies it to later statements of the session.
                return default(T);
            }

            using (SqliteCommand command = _connection.Sqlite.CreateCommand())
            {
                // Without its transaction, a command on a connection with a pending transaction
                // fails, as in OLE DB.
                command.Transaction = _transaction?.Sqlite;
                command.CommandText = Translate(CommandText, _connection.HideDeleted);
                for (int i = 0; i < Parameters.Items.Count; i++)
                {
                    command.Parameters.AddWithValue("@p" + (i + 1), Parameters.Items[i].SqliteValue);
                }
                try
                {
                    return execute(command);
                }
                catch (SqliteException ex)
                {
                    throw new OleDbException(ex.Message, ex);
                }
            }
        }

        // VFP's SQL in SQLite's words: .AND./.OR./.NOT. and ! as words, .T./.F. as 1/0, + joining
        // character fields (but adding numbers in an UPDATE's SET), ? markers by position and
        // compared without trailing spaces, NVL as COALESCE and DELETED() as the deletion mark.
        // With SET DELETED ON, deleted records are left out of every table read or updated.
        private static string Translate(string sql, bool hideDeleted)
        {
            var tokens = Token.Matches(sql).Cast<Match>().Select(m => m.Value).ToList();
            string verb = tokens[0].ToUpperInvariant();
            bool inSet = verb == "UPDATE";
            bool hasWhere = false;
            int marker = 0;
            var result = new StringBuilder();
            for (int i = 0; i < tokens.Count; i++)
            {
                string token = tokens[i];
                switch (token.ToUpperInvariant())
                {
                    case ".AND.": token = "AND"; break;
                    case ".OR.": token = "OR"; break;
                    case ".NOT.":
                    case "!": token = "NOT"; break;
                    case ".T.": token = "1"; break;
                    case ".F.": token = "0"; break;
                    case "+": token = inSet ? "+" : "||"; break;
                    case "?": token = "@p" + ++marker + " COLLATE RTRIM"; break;
                    case "NVL": token = "COALESCE"; break;
                    case "DELETED":
                        token = "_deleted";
                        i += 2;
                        break;
                    case "WHERE":
                        inSet = false;
                        hasWhere = true;
                        if (hideDeleted && verb == "UPDATE")
                        {
                            token = "WHERE NOT _deleted AND (";
                        }
                        break;
                    case "FROM":
                    case "JOIN":
                        if (hideDeleted && verb == "SELECT")
                        {
                            token += $" (SELECT * FROM {tokens[i + 1]} WHERE NOT _deleted) {tokens[i + 1]}";
                            i++;
                        }
                        break;
                }
                result.Append(token).Append(' ');
            }
            if (hideDeleted && verb == "UPDATE")
            {
                result.Append(hasWhere ? ")" : "WHERE NOT _deleted");
            }
            return result.ToString();
        }

        // A field's value as the provider gives it: a logical field as bool, a date as DateTime and
        // any other number as decimal.
        private static object VfpValue(SqliteDataReader reader, int ordinal)
        {
            if (reader.IsDBNull(ordinal))
            {
                return DBNull.Value;
            }
            switch (reader.GetDataTypeName(ordinal).ToUpperInvariant())
            {
                case "LOGICAL":
                    return reader.GetInt64(ordinal) != 0;
                case "DATE":
                    return DateTime.Parse(reader.GetString(ordinal), CultureInfo.InvariantCulture);
            }
            object value = reader.GetValue(ordinal);
            return value is long || value is double ? Convert.ToDecimal(value, CultureInfo.InvariantCulture) : value;
        }
    }

    public sealed class OleDbDataReader : IDisposable
    {
        private readonly string[] _names;
        private readonly List<object[]> _rows;
        private int _row = -1;

        internal OleDbDataReader(string[] names, List<object[]> rows)
        {
            _names = names;
            _rows = rows;
        }

        public bool HasRows => _rows.Count > 0;

        public bool Read()
        {
            return ++_row < _rows.Count;
        }

        public int GetOrdinal(string name)
        {
            int ordinal = Array.FindIndex(_names, n => n.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (ordinal < 0)
            {
                throw new IndexOutOfRangeException(name);
            }
            return ordinal;
        }

        /// <summary>
        /// Before the first Read or after the last row, this throws ArgumentOutOfRangeException
        /// from the list, where OleDbDataReader throws InvalidOperationException.
        /// </summary>
        public object this[string name] => _rows[_row][GetOrdinal(name)];

        public string GetString(int ordinal)
        {
            return (string)_rows[_row][ordinal];
        }

        public decimal GetDecimal(int ordinal)
        {
            // A value of another type is converted, so a long or numeric text gives a decimal
            // here, where OleDbDataReader.GetDecimal throws InvalidCastException for a field that
            // is not decimal. GetBoolean below converts in the same way.
            return Convert.ToDecimal(_rows[_row][ordinal], CultureInfo.InvariantCulture);
        }

        public bool GetBoolean(int ordinal)
        {
            return Convert.ToBoolean(_rows[_row][ordinal], CultureInfo.InvariantCulture);
        }

        public DateTime GetDateTime(int ordinal)
        {
            return (DateTime)_rows[_row][ordinal];
        }

        public void Dispose()
        {
        }
    }
}
