/*
 * Picks an NHibernate dialect from the database product name and major version that ADO.NET
 * reports in the DataSourceInformation schema. It opens a connection from the provider just long
 * enough to read that schema row. It then matches the product name against known names and, for
 * some products, the major version. A product or version with no match is logged and ends in
 * HibernateException. Because that is not a DbException, DialectResolverSet does not move on to
 * another resolver after this one.
 */
using System;
using Spring.Data.Common;
using System.Data.Common;
using System.Data;
using VALRELIO.Runtime.EntityService.Common;
using VALRELIO.Runtime.Common.Logging;

namespace NHibernate.Dialect.Resolver
{
    /// <summary>
    /// 解析方言类的标准方言解析器，根据数据库连接的数据源信息解析方言。<br/>
    /// 用户可通过这个类了解解析的细节，也可参考这个类中方法的实现来扩展或自定义方言类！
    /// </summary>
    public class StandardDialectResolver : AbstractDialectResolver
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<StandardDialectResolver>();
        /// <summary>
        /// 获取方言类
        /// </summary>
        /// <returns>方言类</returns>
        public override Dialect ResolveDialect(IDbProvider provider)
        {
            DataRow sqlMetaData = null;
            using (DbConnection connection = (DbConnection)provider.CreateConnection())
            {
                try
                {
                    // Open failures are logged and rethrown as VALRELIODasException carrying the
                    // data source and database name; errors from GetSchema are not caught here.
                    connection.Open();
                }
                catch (DbException ex)
                {
                     logger.WriteTraceLog(LogLevel.EXCEPTION, 
                         "不能打开指定的数据库，数据连接为: "+ connection.DataSource + "/" + connection.Database);
                     throw new VALRELIODasException(ex, "000038$DAS_DB_CAN_NOT_OPEN_CONNECTION", connection.DataSource + "/" + connection.Database);
                }
                DataTable sqlMetaTable = connection.GetSchema("DataSourceInformation");
                // Only the first row is read. The connection is disposed at the end of the using
                // block, before the values are parsed.
                sqlMetaData = sqlMetaTable.Rows[0];
            }
            string dbVersion = sqlMetaData.Field<string>("DataSourceProductVersionNormalized");
            // The major version is the text before the first dot, so "10.50.1600" gives 10. The
            // normalized version must contain a dot, or Substring throws.
            int majorVersion = Convert.ToInt32(dbVersion.Substring(0, dbVersion.IndexOf(".")));
            string dbProductName = sqlMetaData.Field<string>("DataSourceProductName");
            #region  可以参照NHibernate使用的默认方言解析器来做扩展！/NHibernate/Dialect/NHibernateDialect.cs -- GetDialect()
            // Product names are matched either exactly and case-sensitively with == or by prefix
            // with StartsWith.
            if ("MySQL" == dbProductName)
            {
                return new MySQLDialect();
            }
            else if ("PostgreSQL" == dbProductName || "Npgsql" == dbProductName) // Npgsql 以驱动名作产品名
            {
                return new PostgreSQLDialect();
            }
            else if (dbProductName.StartsWith("Microsoft SQL Server")) 
            {
                // Major 9 gives MsSql2005Dialect and 10 gives MsSql2008Dialect. Every other
                // version falls to MsSql2000Dialect, so "11.00.2100" with major 11 gets
                // MsSql2000Dialect.
                switch (majorVersion)
                {
                    case 9: 
                        return new MsSql2005Dialect();
                    case 10: 
                        return new MsSql2008Dialect();
                    default: 
                        return new MsSql2000Dialect();
                }
            }
            else if ("Sybase SQL Server" == dbProductName ||
                            "Adaptive Server Enterprise" == dbProductName) 
            {
                // Only majors 9 and 10 are mapped; any other version leaves the switch and reaches
                // the exception at the end.
                switch (majorVersion)
                {
                    case 9: return new SybaseASA9Dialect();
                    case 10: return new SybaseSQLAnywhere10Dialect();
                }
            }
            else if (dbProductName.StartsWith("Adaptive Server Anywhere")) 
            {
                // Only majors 10 and 11 are mapped; other versions fall through to the exception
                // at the end.
                switch (majorVersion)
                {
                    case 10:
                        return new SybaseSQLAnywhere10Dialect();
                    case 11:
                        return new SybaseSQLAnywhere11Dialect();
                }
            }
            else if ("Informix Dynamic Server" == dbProductName)
            {
                return new InformixDialect();
            }
            else if (dbProductName.StartsWith("DB2/")) 
            {
                return new DB2Dialect();
            }
            else if ("Oracle" == dbProductName)
            {
                // Majors 11 and 10 both use Oracle10gDialect. Versions outside 8 to 11 are logged
                // here and then also reach the exception below.
                switch (majorVersion)
                {
                    case 11: return new Oracle10gDialect();
                    case 10: return new Oracle10gDialect(); 
                    case 9: return new Oracle9iDialect();
                    case 8: return new Oracle8iDialect();
                    default: logger.WriteSystemLog(LogLevel.EXCEPTION,
                        "不支持的Oracle版本 ["+majorVersion+"]"); break;
                }
            }
            #endregion
            // Reached for unknown product names and unmapped versions; the message reports the
            // full normalized version string under majorVersion.
            logger.WriteSystemLog(LogLevel.EXCEPTION, "Unable to determine Dialect to use [name=" + dbProductName 
                + ", majorVersion=" + dbVersion + "]; user must register resolver or explicitly set \'hibernate.dialect\'");
            throw new HibernateException("Unable to determine Dialect to use [name=" + dbProductName 
                + ", majorVersion=" + dbVersion + "]; user must register resolver or explicitly set \'hibernate.dialect\'");
        }
    }
}
