/*
 * Reloads the NHibernate mapping and rebuilds the session factories when the runtime starts and
 * again on refresh. Both handlers log a message, load the mapping files through MetaBinder, then
 * reload SessionFactoryFactory with the Hibernate properties from DatabaseConfig.
 */
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.Core.Databases;

namespace VALRELIO.Runtime.EntityService
{
    public class EntityServiceListener : AbstractRuntimeListener
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<EntityServiceListener>();
        private const string NAMED_SQL = "namedSql";

        public override void OnStart(RuntimeEventArgs e)
        {
            logger.WriteSystemLog(LogLevel.Info, "初始化NHibernate映射文件: OnStart");
            // Mappings are loaded before the session factories are rebuilt, here and in OnRefresh.
            MetaBinder.LoadHbm();
            InitNHibernate();
        }

        private void InitNHibernate()
        {
            // The properties are read from DatabaseConfig.Instance on each call, so a refresh uses
            // the values current at that moment.
            EntityService.Entity.SessionFactoryFactory.Reload(DatabaseConfig.Instance.HibernateProperties);
        }

        public override void OnRefresh(RuntimeEventArgs e)
        {
            logger.WriteSystemLog(LogLevel.Info, "重新初始化NHibernate映射文件: OnRefresh");
            MetaBinder.LoadHbm();
            InitNHibernate();
        }
    }
}
