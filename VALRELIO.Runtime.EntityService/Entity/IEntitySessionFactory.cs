/*
 * Narrows the session factory contract so both GetSession overloads return entity sessions, and
 * exposes the underlying NHibernate session factory.
 */
using NHibernate.Dialect;
using NHibernate.Dialect.Resolver;
using VALRELIO.Runtime.EntityService.Common;

namespace VALRELIO.Runtime.EntityService.Entity
{
    public interface IEntitySessionFactory : IDASSessionFactory
    {
        new IEntitySession GetSession();

        new IEntitySession GetSession(bool batchUpdate);

        global::NHibernate.ISessionFactory SessionFactory { get; }
    }
}
