/*
 * Copies every argument of an ArgumentCollection onto an NHibernate query by its bare
 * ParameterName, without prefix or suffix. It returns the same query so that calls can be chained.
 */
using VALRELIO.Runtime.EntityService.Query;

namespace VALRELIO.Runtime.EntityService.Entity
{
    internal static class EntitySessionExtensions
    {
        public static global::NHibernate.IQuery SetParameters(this global::NHibernate.IQuery query, ArgumentCollection paramList)
        {

            foreach (ArgumentCollection.Argument parameter in paramList)
            {
                query.SetParameter(parameter.ParameterName, parameter.Value);
            }

            return query;
        }
    }
}
