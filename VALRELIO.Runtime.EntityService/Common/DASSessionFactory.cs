/*
 * Creates sessions through the subclass hook InnerGetSession and calls Initialize on each one
 * before handing it out, so callers always get a session whose transaction manager is ready. The
 * parameterless GetSession asks for batch update on.
 */
using VALRELIO.Runtime.Core.Databases;
using VALRELIO.Runtime.Diagnostics;

namespace VALRELIO.Runtime.EntityService.Common
{
    public abstract class DASSessionFactory : IDASSessionFactory
    {
        private readonly IGTPDbProvider _provider;
        protected DASSessionFactory(IGTPDbProvider provider)
        {
            _provider = provider;
        }

        public IDASSession GetSession()
        {
            return GetSession(true);
        }

        public IDASSession GetSession(bool batchUpdate)
        {
            var session = InnerGetSession(batchUpdate);
            session.Initialize();
            return session;
        }

        public IGTPDbProvider Provider
        {
            get { return _provider; }
        }

        public string DataSourceName { get { return _provider.DataSourceName; } }

        protected abstract IDASSession InnerGetSession(bool batchUpdate);
    }
}
