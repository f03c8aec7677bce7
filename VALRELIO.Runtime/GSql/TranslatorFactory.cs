/*
 * Supplies the SQL dialect helper and two string utilities: escaping SQL Server's bracket wildcard
 * in LIKE patterns, and reading a foreign-key name from a database error message.
 */
using System.Text.RegularExpressions;
using VALRELIO.Runtime.GSql.Dialect;

namespace VALRELIO.Runtime.GSql.Client
{
    public enum NativeDb
    {
        Unknown,
        Oracle,
        MSSQLServer,
        Gsql
    }
}

namespace VALRELIO.Runtime.GSql.Client.Translator
{
    public static class TranslatorFactory
    {
        public static BaseDialect GetTranslator(VALRELIO.Runtime.GSql.Client.NativeDb nativeDb)
        {
            // Every NativeDb value, Unknown included, gets a new BaseDialect.
            return new BaseDialect();
        }

        /// <summary>
        /// 按数据库类型补充 LIKE 模式的转义：SQL Server 的 [ 也是通配符
        /// </summary>
        public static string PrepareLikePattern(string input, char escape, string databaseType)
        {
            if (databaseType != null && databaseType.Contains("SQL Server"))
            {
                // E.g. with escape \ the pattern a[b becomes a\[b; the database type check is
                // case-sensitive.
                return input.Replace("[", escape + "[");
            }
            return input;
        }
    }
}

namespace VALRELIO.Runtime.GSql.Dialect
{
    public class BaseDialect
    {
        private static readonly Regex _fkName = new Regex("(?:constraint \"([^\"]+)\")|(?:constraint \\((?:[^.)]+\\.)?([^)]+)\\))", RegexOptions.IgnoreCase);

        /// <summary>
        /// 从数据库的外键错误消息中取外键名（PostgreSQL、SQL Server 为 constraint "名"，Oracle 为 constraint (模式.名)）
        /// </summary>
        public virtual string ParseFKNameFormExceptionMessage(string message)
        {
            Match match = _fkName.Match(message ?? "");
            // Group 1 holds a double-quoted name, and group 2 holds the name after an optional
            // schema prefix; e.g. constraint (APP.FK_X) gives FK_X, and a null or unmatched
            // message gives null.
            return !match.Success ? null : match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value;
        }
    }
}
