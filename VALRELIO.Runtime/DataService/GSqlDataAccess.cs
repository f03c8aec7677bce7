/*
 * Runs queries against a PostgreSQL data source through one lazily opened Npgsql connection,
 * translating a few Oracle-style functions first. Translate scans the text with one regex that
 * matches either a quoted literal or the opening of a TO_DATE, TO_CHAR or CONCAT call. Literals
 * are copied untouched, so function names inside strings are never rewritten. ReadArguments then
 * splits that call's arguments and translates each one recursively. GetNextSequence reserves
 * values from a sequence through the default data source, creating the sequence on first use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace VALRELIO.Runtime.DataService
{
    /// <summary>
    /// GSql 数据访问：把 GSql 语句转换为 PostgreSQL 语句后在数据源上执行
    /// </summary>
    public class GSqlDataAccess : IDisposable
    {
        public const string DefaultDataSource = "default";

        readonly DataSourceConfig _dataSource;
        NpgsqlConnection _connection;

        public GSqlDataAccess(DataSourceConfig dataSource)
        {
            _dataSource = dataSource;
        }

        /// <summary>
        /// OPEN only while a connection exists and reports Open; before OpenDatabase or after
        /// Dispose it is CLOSED.
        /// </summary>
        public DataBaseConnState ConnState
        {
            get
            {
                return _connection != null && _connection.State == ConnectionState.Open
                    ? DataBaseConnState.OPEN : DataBaseConnState.CLOSED;
            }
        }

        public void OpenDatabase()
        {
            // The connection is created once and reopened if it was closed, so every query method
            // can call this first.
            if (_connection == null)
            {
                _connection = new NpgsqlConnection(_dataSource.ConnectionString);
            }
            if (_connection.State != ConnectionState.Open)
            {
                _connection.Open();
            }
        }

        public DataSet SelectDataSet(string sql)
        {
            OpenDatabase();
            DataSet ds = new DataSet();
            using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(Translate(sql), _connection))
            {
                adapter.Fill(ds);
            }
            return ds;
        }

        /// <summary>
        /// Runs its SQL as given, without Translate.
        /// </summary>
        object _executeScalar(string sql)
        {
            OpenDatabase();
            using (NpgsqlCommand cmd = new NpgsqlCommand(sql, _connection))
            {
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// 把 GSql（类 Oracle 写法）转换为 PostgreSQL
        /// </summary>
        public static string Translate(string gsql)
        {
            StringBuilder sql = new StringBuilder();
            int pos = 0;
            for (Match match = _token.Match(gsql); match.Success; match = _token.Match(gsql, pos))
            {
                sql.Append(gsql, pos, match.Index - pos);
                pos = match.Index + match.Length;
                // Group 1 fails for a string literal, which is copied as is.
                if (!match.Groups[1].Success)
                {
                    sql.Append(match.Value);
                    continue;
                }
                List<string> args = new List<string>();
                pos = ReadArguments(gsql, pos, args);
                string name = match.Groups[1].Value.ToUpperInvariant();
                // Only the two-argument form whose second argument is the literal 'ts' is
                // rewritten; if the first argument cannot be parsed it is cast exactly as written.
                if (name == "TO_DATE" && args.Count == 2 && args[1].Trim().ToLowerInvariant() == "'ts'")
                {
                    // 时间按本进程的区域设置读取（与调用方的 DateTime.Parse 一致），再以 ISO 格式交给数据库
                    string time = args[0].Trim();
                    DateTime value;
                    if (DateTime.TryParse(time.Trim('\'').Replace("''", "'"), out value))
                    {
                        time = "'" + value.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture) + "'";
                    }
                    sql.Append("CAST(").Append(time).Append(" AS TIMESTAMP)");
                }
                else if (name == "TO_CHAR" && args.Count == 1)
                {
                    // TO_CHAR(id) gives CAST(id AS VARCHAR); other argument counts fall through to
                    // the last branch.
                    sql.Append("CAST(").Append(args[0].Trim()).Append(" AS VARCHAR)");
                }
                else if (name == "CONCAT")
                {
                    // || 保留 NULL：CONCAT('0', NULL) 为 NULL（树的根节点靠它识别）
                    sql.Append("(").Append(string.Join(" || ", args.ConvertAll(a => a.Trim()))).Append(")");
                }
                else
                {
                    // Any other matched call keeps its original name and its untrimmed, translated
                    // arguments, so to_char(a, 'x') comes out unchanged apart from any translation
                    // inside a.
                    sql.Append(match.Groups[1].Value).Append("(").Append(string.Join(",", args)).Append(")");
                }
            }
            return sql.Append(gsql, pos, gsql.Length - pos).ToString();
        }

        /// <summary>
        /// Literals allow doubled quotes as escapes; the \b stops a name such as my_concat( from
        /// matching.
        /// </summary>
        static readonly Regex _token = new Regex(@"'(?:[^']|'')*'|\b(to_date|to_char|concat)\s*\(", RegexOptions.IgnoreCase);

        /// <summary>
        /// 从左括号之后读出函数的各个参数（各自已转换），返回右括号之后的位置
        /// </summary>
        static int ReadArguments(string gsql, int pos, List<string> args)
        {
            // depth counts parentheses opened inside the current call, so commas in nested calls
            // do not split arguments: CONCAT(f(a, b), c) yields the two arguments f(a, b) and c.
            int depth = 0;
            int start = pos;
            for (; pos < gsql.Length; pos++)
            {
                char c = gsql[pos];
                if (c == '\'')
                {
                    Match literal = _token.Match(gsql, pos);
                    // An unterminated literal makes the regex match elsewhere or not at all;
                    // either way the scan ends and throws.
                    if (literal.Index != pos)
                    {
                        break;
                    }
                    // Skips the whole literal so quotes, commas and parentheses inside it are
                    // ignored.
                    pos += literal.Length - 1;
                }
                else if (c == '(')
                {
                    depth++;
                }
                else if (c == ')' && depth > 0)
                {
                    depth--;
                }
                else if ((c == ',' || c == ')') && depth == 0)
                {
                    // Each argument is translated before it is added, so nested TO_DATE or CONCAT
                    // calls are rewritten too; an empty call such as f() adds one empty argument.
                    args.Add(Translate(gsql.Substring(start, pos - start)));
                    start = pos + 1;
                    if (c == ')')
                    {
                        return pos + 1;
                    }
                }
            }
            // Reached when the text ends before the call's closing parenthesis or inside a
            // literal.
            throw new ArgumentException("000005$GSQL_PARENTHESIS_NOT_CLOSED:" + gsql);
        }

        public void Dispose()
        {
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }

        public static long GetNextSequence(string sequenceName)
        {
            return GetNextSequence(sequenceName, 1);
        }

        /// <summary>
        /// 从默认数据源的序列中取 count 个连续值，返回其中第一个；序列在首次使用时创建
        /// </summary>
        public static long GetNextSequence(string sequenceName, int count)
        {
            // Strips quotes from the name and wraps it as a double-quoted identifier inside a
            // string literal for nextval and setval; with the outer single quotes trimmed it
            // becomes the identifier for create sequence.
            string name = "'\"" + sequenceName.Replace("\"", "").Replace("'", "") + "\"'";
            using (GSqlDataAccess access = GSqlDataAccessFactory.GetDataAccess(DefaultDataSource))
            {
                access._executeScalar("create sequence if not exists " + name.Trim('\''));
                // pg_advisory_xact_lock on the sequence's oid serializes callers of this method.
                // For count 3 with nextval returning 10, setval stores 12 and returns it, and the
                // method returns 12 - 3 + 1 = 10, reserving 10 to 12.
                long last = Convert.ToInt64(access._executeScalar((count == 1
                    ? "select nextval(" + name + ")"
                    : "select setval(" + name + ", nextval(" + name + ") + " + (count - 1) + ")") + " from pg_advisory_xact_lock(" + name + "::regclass::oid::int8)"));
                return last - count + 1;
            }
        }
    }
}
