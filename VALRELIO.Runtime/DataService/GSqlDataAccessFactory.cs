/*
 * Creates a new data-access object on each call from the named data source's configuration, so
 * nothing is cached.
 */
namespace VALRELIO.Runtime.DataService
{
    public static class GSqlDataAccessFactory
    {
        public static GSqlDataAccess GetDataAccess(string dataSourceName)
        {
            return new GSqlDataAccess(DataSourceConfig.Get(dataSourceName));
        }
    }
}
