/*
 * Drops, creates or updates the database schema for a named data source with NHibernate's schema
 * tools. Each call builds a fresh Configuration from SessionFactoryFactory. The arguments false,
 * true mean the DDL is not echoed to the console but is run against the database.
 */
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.EntityService.Entity;
using NHibernate.Cfg;
using NHibernate.Tool.hbm2ddl;

namespace VALRELIO.Runtime.EntityService.Tools
{
    public class SchemaManager
    {
        public static void DropSchema(string dsName)
        {
            Configuration config = CreateConfig(dsName);
            var export = new SchemaExport(config);
            export.Drop(false, true);
        }

        public static void CreateSchema(string dsName)
        {
            Configuration config = CreateConfig(dsName);
            var export = new SchemaExport(config);
            export.Create(false, true);
        }

        public static void UpdateSchema(string dsName)
        {
            Configuration config = CreateConfig(dsName);
            var export = new SchemaUpdate(config);
            export.Execute(false, true);
        }

        private static Configuration CreateConfig(string dsName)
        {
            return SessionFactoryFactory.GetConfiguration(dsName);
        }
    }
}
