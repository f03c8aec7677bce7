/*
 * Renders an "is not null" test on a single projection, with one shared ToSql step for both HQL
 * and GSQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.EntityService.Projections;
using VALRELIO.Runtime.EntityService.Query;

namespace VALRELIO.Runtime.EntityService.Conditions
{
    internal class NotNullCondition : Condition
    {
        Projection _projection;
        public Projection Projection
        {
            get { return _projection; }
            set { _projection = value; }
        }
        public override string ToHQLString(IPersistentEntityInfo entityInfo, string alias, ArgumentCollection paramList)
        {
            return ToSql((projection)=>projection.ToHQLString(entityInfo, alias));
        }

        public override string ToGSQLString(IEntityInfo entityInfo)
        {
            // Passes true as forCondition, whereas ProjectionList passes false to its elements.
            return ToSql((projection) => projection.ToGSQLString(entityInfo, true));
        }

        /// <summary>
        /// Builds a fresh instance that carries only the converted projection, instead of cloning
        /// this one. The projection must be set.
        /// </summary>
        internal override Condition ConvertToQueryCondition(IDictionary<string, string> propertyPathAliasMap)
        {
            return new NotNullCondition { _projection = _projection.ConvertToQueryConditionProjection(propertyPathAliasMap) };
        }

        /// <summary>
        /// The callback renders the projection and the suffix is appended. Example: a projection
        /// rendering as "a.Name" yields "a.Name is not null".
        /// </summary>
        private string ToSql(Func<Projection, string> callback)
        {
            StringBuilder stb = new StringBuilder();
            string property = callback(_projection);
            stb.Append(property).Append(" is not null");
            return stb.ToString();
        }
        public override string ToString()
        {
            return (_projection == null ? "empty" : _projection.ToString()) + " is not null";
        }
    }
}
