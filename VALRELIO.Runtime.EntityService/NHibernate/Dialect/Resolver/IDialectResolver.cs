/*
 * Contract that maps a Spring database provider to an NHibernate SQL dialect.
 */
using Spring.Data.Common;

namespace NHibernate.Dialect.Resolver
{
    public interface IDialectResolver
    {
        Dialect ResolveDialect(IDbProvider provider);
    }
}
