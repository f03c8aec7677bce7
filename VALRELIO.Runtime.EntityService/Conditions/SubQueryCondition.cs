/*
 * Compares a projection with the result of a nested entity query, rendered in HQL as "projection
 * op (subquery)". Only HQL is produced: both the GSQL rendering and the conversion to a query
 * condition throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VALRELIO.Runtime.EntityService.Query;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.EntityService.Projections;

namespace VALRELIO.Runtime.EntityService.Conditions
{
    /// <summary>
    /// 值为子查询条件
    /// </summary>
    internal class SubQueryCondition : Condition
    {
        #region Private Members
        private Projection _projection;
        string _op;
        private IEntityQuery _subQuery;
        #endregion
        
        #region Public Properties

        /// <summary>
        /// 投影
        /// </summary>
        public Projection Projection
        {
            get { return _projection; }
            set { _projection = value; }
        }

        /// <summary>
        /// Condition操作符
        /// </summary>
        public string Op
        {
            get { return _op; }
            set { _op = value; }
        }

        /// <summary>
        /// 子查询
        /// </summary>
        public IEntityQuery SubQuery
        {
            get { return _subQuery; }
            set { _subQuery = value; }
        }

        #endregion
        #region IExpression Members

        public override string ToHQLString(IPersistentEntityInfo entityInfo, string alias,ArgumentCollection paramList)
        {
            // The projection is not checked here, but it must also be set.
            if(_subQuery == null)
                throw new ArgumentNullException("_subQuery");
            
            string proj = _projection.ToHQLString(entityInfo, alias);

            StringBuilder stb = new StringBuilder(100);
            // Op is inserted verbatim, so it must be a complete operator such as "in".
            stb.Append(proj).Append(" ").Append(Op).Append(" ");
            // The subquery renders with the outer paramList, so its arguments go into the same
            // collection as those of the outer query.
            string hql = _subQuery.ToHQLString(paramList);
            // Example: a projection "__root1.Id", the Op "in" and subquery text "S" give
            // "__root1.Id in (S)".
            stb.Append("(").Append(hql).Append(")");
            return stb.ToString();
        }

        public override string ToGSQLString(IEntityInfo entityInfo)
        {
            throw new NotSupportedException();
        }
        #endregion IExpression Members

        internal override Condition ConvertToQueryCondition(IDictionary<string, string> propertyPathAliasMap)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// In this debug text, a missing projection shows as "null" and a missing subquery as
        /// "empty".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1} {2}",
                _projection == null ? "null" : _projection.ToString(),
                _op,
                _subQuery == null ? "empty" : _subQuery.ToString());
        }
    }
}
