using VALRELIO.Runtime.EntityService.Query;

namespace VALRELIO.Runtime.EntityService.Entity
{
    internal static class EntitySessionExtensions
    {
        public static NHibernate.IQuery SetParameters(this NHibernate.IQuery query, ArgumentCollection paramList)
        {

            foreach (ArgumentCollection.Argument parameter in paramList)
            {
                query.SetParameter(parameter.ParameterName, parameter.Value);
            }

            return query;
        }
    }
}
