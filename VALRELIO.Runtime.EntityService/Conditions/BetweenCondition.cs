/*
 * Builds a range predicate of the form "property between lower and higher" for one projected
 * property. ToHQLString registers both bounds in the caller's ArgumentCollection and writes their
 * parameter names. ToGSQLString instead writes the bounds inline through
 * Condition.ConvertToGSqlLiteral. ConvertToQueryCondition returns a shallow copy whose projection
 * is rewritten through an alias map, which leaves this instance unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VALRELIO.Runtime.Metadata;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.EntityService.Common;
using VALRELIO.Runtime.EntityService.Query;
using VALRELIO.Runtime.EntityService.Projections;

namespace VALRELIO.Runtime.EntityService.Conditions
{
    /// <summary>
    /// 限定属性在某个范围
    /// </summary>
    internal class BetweenCondition : Condition
    {
        /// <summary>
        /// Must be set before either string method runs, because both of them dereference it
        /// without a check.
        /// </summary>
        private Projection _projection;

        /// <summary>
        /// 属性投影
        /// </summary>
        public Projection Projection
        {
            get
            {
                return _projection;
            }
            set
            {
                _projection = value;
            }
        }

        private object _lower;

        /// <summary>
        /// 下限
        /// </summary>
        public Object Lower
        {
            get
            {
                return _lower;
            }
            set
            {
                _lower = value;
            }
        }

        private object _higher;

        /// <summary>
        /// 上限
        /// </summary>
        public Object Higher
        {
            get
            {
                return _higher;
            }
            set
            {
                _higher = value;
            }
        }

        /// <summary>
        /// 产生HQL查询语句
        /// </summary>
        /// <param name="entityInfo">持久化实体</param>
        /// <param name="alias">别名</param>
        /// <param name="paramList">参数列表</param>
        /// <returns>HQL</returns>
        public override string ToHQLString(IPersistentEntityInfo entityInfo, string alias, ArgumentCollection paramList)
        {
            String property = _projection.ToHQLString(entityInfo, alias);
            StringBuilder sb = new StringBuilder(100);
            // The lower bound is added to paramList before the higher one, so their parameters
            // appear in that order. For example, a range of 1 to 10 renders as the property text,
            // " between ", the placeholder name for 1, " and ", then the placeholder name for 10.
            sb.Append(property)
                .Append(" between ")
                .Append(paramList.Add(_lower).SqlParameterName)
                .Append(" and ").Append(paramList.Add(_higher).SqlParameterName);
            return sb.ToString();
        }

        /// <summary>
        /// 产生SQL查询语句
        /// </summary>
        /// <param name="entityInfo">实体</param>
        /// <returns>SQL</returns>
        public override string ToGSQLString(IEntityInfo entityInfo)
        {
            // The true flag asks for the condition form. For a SimpleProjection this means a
            // property compiled to several data fields contributes only its first one.
            String property = _projection.ToGSQLString(entityInfo,true);
            StringBuilder sb = new StringBuilder(100);

            sb.Append(property)
                .Append(" between ")
                .Append(Condition.ConvertToGSqlLiteral(_lower))
                .Append(" and ")
                .Append(Condition.ConvertToGSqlLiteral(_higher));
            return sb.ToString();
        }

        internal override Condition ConvertToQueryCondition(IDictionary<string, string> propertyPathAliasMap)
        {
           // MemberwiseClone copies the bounds by reference and only the copy's projection is
           // replaced, so this instance keeps its original property path.
           var cloned = MemberwiseClone() as BetweenCondition;

            cloned.Projection = _projection.ConvertToQueryConditionProjection(propertyPathAliasMap);

            return cloned;
        }
    }
}
