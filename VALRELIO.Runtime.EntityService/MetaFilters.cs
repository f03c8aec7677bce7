/*
 * Predicate delegates that decide whether a persistent entity or a query entity is included in
 * translation.
 */
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Metadata.Model.Query;
using VALRELIO.Runtime.Metadata.Engine;

namespace VALRELIO.Runtime.EntityService
{
    delegate bool EntityFilterPredicate(IPersistentEntityInfo entity);

    delegate bool QueryFilterPredicate(IQueryEntityInfo entity);
}
