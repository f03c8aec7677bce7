namespace VALRELIO.Runtime.NamedSql
{
    public static class NamedSqlUtils
    {
        /// <summary>
        /// 转义命名 SQL 中作占位符用的字符（# 和 $ 双写）
        /// </summary>
        public static string NamedSqlEscapeInvalidChars(string sql)
        {
            return sql == null ? null : sql.Replace("#", "##").Replace("$", "$$");
        }
    }
}
