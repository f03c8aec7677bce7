/*
 * Projects a raw expression string. Both renderings return the string unchanged, ignoring entity
 * and alias, and conversion returns this same instance because there are no property paths to
 * remap.
 */
using System.Collections.Generic;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.EntityService.Projections
{
    internal class ExpressionProjection : Projection
    {
        /// <summary>
        /// Nothing rewrites this text, so it is inserted into the query exactly as written.
        /// </summary>
        private string _expression;

        public string Expression
        {
            get { return _expression; }
            set { _expression = value; }
        }

        internal override string ToHQLString(IPersistentEntityInfo entityInfo, string alias)
        {
            return _expression;
        }

        internal override string ToGSQLString(IEntityInfo entityInfo, bool forCondition)
        {
            return _expression;
        }

        internal override Projection ConvertToQueryConditionProjection(IDictionary<string, string> propertyPathAliasMap)
        {
            return this;
        }
    }
}
