/*
 * Renders an "is null" test on a single projection for both HQL and GSQL. It follows the same
 * pattern as NotNullCondition, but converts by cloning.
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
    internal class NullCondition : Condition
    {
        Projection _projection;

        public Projection Projection
        {
            get { return _projection; }
            set { _projection = value; }
        }

        public override string ToHQLString(IPersistentEntityInfo entityInfo, string alias,ArgumentCollection paramList)
        {
            return ToSql(() => _projection.ToHQLString(entityInfo, alias));
        }

        /// <summary>
        /// The projection must be set before rendering. Example: a projection rendering as "a.Code"
        /// yields "a.Code is null".
        /// </summary>
        private string ToSql(Func<string> callback)
        {
            StringBuilder stb = new StringBuilder();
            string property = callback();
            stb.Append(property).Append(" is null");
            return stb.ToString();
        }

        public override string ToGSQLString(IEntityInfo entityInfo)
        {
            return ToSql(() => _projection.ToGSQLString(entityInfo, true));
        }

        /// <summary>
        /// MemberwiseClone keeps any other state of this node, and only the projection is replaced
        /// with its converted copy.
        /// </summary>
        internal override Condition ConvertToQueryCondition(IDictionary<string, string> propertyPathAliasMap)
        {
            NullCondition clone = MemberwiseClone() as NullCondition;
            clone._projection = _projection.ConvertToQueryConditionProjection(propertyPathAliasMap);
            return clone;
        }
    }
}
