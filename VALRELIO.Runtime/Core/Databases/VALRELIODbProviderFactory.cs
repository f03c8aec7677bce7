/*
 * Builds PostgreSQL data-source providers from named data-source configuration and reads
 * NHibernate properties from the hibernate section. First use of the factory registers a
 * translation of the PostgreSQL foreign-key SQLSTATE to DatabaseForeignKeyException, so Spring's
 * error translation reports such violations with that type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Npgsql;
using Spring.Dao;
using Spring.Data.Common;
using Spring.Data.Support;
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.DataService;

namespace VALRELIO.Runtime.Core.Databases
{
    /// <summary>
    /// 数据源提供器：数据源名、数据库类型（valrelio.config 的 dataSources 节）和连接
    /// </summary>
    public interface IGTPDbProvider : IDbProvider
    {
        string DataSourceName { get; }

        string DatabaseType { get; }

        string ConnectionString { get; }
    }

    public static class VALRELIODbProviderFactory
    {
        /// <summary>
        /// A static constructor runs once, before GetDbProvider is first called, so the mapping is
        /// in place before any provider from this factory is handed out.
        /// </summary>
        static VALRELIODbProviderFactory()
        {
            // PostgreSQL 的外键约束错误
            ErrorCodeExceptionTranslator.CustomTranslations["23503"] = typeof(DatabaseForeignKeyException);
        }

        /// <summary>
        /// 取给定名称的数据源提供器，没有配置该数据源时返回 null
        /// </summary>
        public static IGTPDbProvider GetDbProvider(string dataSourceName)
        {
            // Only configuration exceptions become null; any other failure while reading the
            // data-source configuration propagates to the caller.
            try
            {
                return new PostgreSqlDbProvider(DataSourceConfig.Get(dataSourceName));
            }
            catch (VALRELIOConfigurationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Thin wrapper over DataSourceConfig: name, type and connection string are read from it on
        /// each access.
        /// </summary>
        private class PostgreSqlDbProvider : IGTPDbProvider
        {
            private readonly DataSourceConfig _config;

            public PostgreSqlDbProvider(DataSourceConfig config)
            {
                _config = config;
            }

            public string DataSourceName
            {
                get { return _config.Name; }
            }

            public string DatabaseType
            {
                get { return _config.Type; }
            }

            public string ConnectionString
            {
                get { return _config.ConnectionString; }
            }

            public IDbConnection CreateConnection()
            {
                // Each call returns a new, unopened connection; the caller opens and disposes it.
                return new NpgsqlConnection(_config.ConnectionString);
            }
        }
    }

    /// <summary>
    /// 违反外键约束
    /// </summary>
    [Serializable]
    public class DatabaseForeignKeyException : DataIntegrityViolationException
    {
        public DatabaseForeignKeyException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// 数据库配置：valrelio.config 的 hibernate 节，每个 property 元素是一项 NHibernate 配置
    /// </summary>
    public class DatabaseConfig
    {
        private static readonly DatabaseConfig _instance = new DatabaseConfig();

        public static DatabaseConfig Instance
        {
            get { return _instance; }
        }

        public IDictionary<string, string> HibernateProperties
        {
            get
            {
                // Rebuilt from the configuration on every read, so each caller gets its own
                // dictionary to change; a missing section gives an empty one.
                Dictionary<string, string> properties = new Dictionary<string, string>();
                XmlElement section = VALRELIOConfigurationManager.GetSection("hibernate") as XmlElement;
                if (section != null)
                {
                    foreach (XmlNode node in section.ChildNodes)
                    {
                        XmlElement property = node as XmlElement;
                        if (property != null)
                        {
                            // Non-element children are skipped, a repeated name keeps the last
                            // value, and the text is trimmed, e.g. a property named x with text "
                            // 5 " gives x = "5".
                            properties[property.GetAttribute("name")] = property.InnerText.Trim();
                        }
                    }
                }
                return properties;
            }
        }
    }
}
