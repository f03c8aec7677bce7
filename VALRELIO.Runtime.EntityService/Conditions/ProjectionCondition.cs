/*
 * Compares two projections with a free-form operator string, so the right side can be another
 * property or an expression rather than a constant. Both renderers write the left side, the
 * operator and the right side separated by spaces. When Escape is set, they also append an escape
 * clause naming backslash. ConvertToQueryCondition copies the condition and rewrites both
 * projections through the same alias map. ToString yields an empty string when either side is
 * missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VALRELIO.Runtime.Metadata;
using VALRELIO.Runtime.Metadata.Utils;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.EntityService.Common;
using VALRELIO.Runtime.EntityService.Query;
using VALRELIO.Runtime.EntityService.Projections;
using VALRELIO.Runtime.Core;

namespace VALRELIO.Runtime.EntityService.Conditions
{
    /// <summary>
    ///属性之间的比较查询。支持...运算更多的自定义运算
    /// </summary>
    public class ProjectionCondition : Condition
    {
        private Projection _lhsProjection;

        /// <summary>
        /// 左边投影表达式
        /// </summary>
        public Projection Left
        {
            get { return _lhsProjection; }
            set { _lhsProjection = value; }
        }

        /// <summary>
        /// 比较运算符
        /// </summary>
        public string Op
        {
            // The operator text is written verbatim between the two sides, for example "=" or
            // "like".
            get { return _op; }
            set { _op = value; }
        }

        private Projection _rhsProjection;

        /// <summary>
        /// 右边投影表达式
        /// </summary>
        public Projection Right
        {
            get { return _rhsProjection; }
            set { _rhsProjection = value; }
        }

        private string _op;
        /// <summary>
        /// When true, both renderers append an escape clause with a backslash, so a backslash in
        /// the compared text escapes like wildcards.
        /// </summary>
        private Boolean _escape;

        /// <summary>
        /// 是否支持转义字符，常用于like条件
        /// </summary>
        public bool Escape
        {
            get { return _escape; }
            set { _escape = value; }
        }

        /// <summary>
        /// 转化为HQL的条件
        /// </summary>
        /// <param name="entityInfo">持久化实体</param>
        /// <param name="alias">别名</param>
        /// <param name="paramList">参数列表</param>
        /// <returns>返回HQL查询条件</returns>
        public override String ToHQLString(IPersistentEntityInfo entityInfo, String alias, ArgumentCollection paramList)
        {
            _lhsProjection.ToHQLString(entityInfo, alias);

            StringBuilder buffer = new StringBuilder(100);
            String leftValue = _lhsProjection.ToHQLString(entityInfo, alias);
            // Neither renderer touches paramList, so any value on the right has to be part of its
            // projection's text already.
            var rightValue = _rhsProjection.ToHQLString(entityInfo, alias);

            buffer.Append(leftValue)
                .Append(" ")
                .Append(Op)
                .Append(" ")
                .Append(rightValue);

            if (_escape)
            {
                buffer.Append(" escape '\\'");
            }
            return buffer.ToString();
        }

        /// <summary>
        /// 转换到SQL中的条件语句
        /// </summary>
        /// <param name="entityInfo">实体</param>
        /// <returns>返回SQL查询语句</returns>
        public override String ToGSQLString(IEntityInfo entityInfo)
        {
            StringBuilder buffer = new StringBuilder(100);
            // Both sides are rendered in condition form, as in the other conditions.
            String leftValue = _lhsProjection.ToGSQLString(entityInfo,true);

            String rightValue = _rhsProjection.ToGSQLString(entityInfo, true);

            buffer.Append(leftValue)
                .Append(" ")
                .Append(Op)
                .Append(" ")
                .Append(rightValue);

            if (_escape)
            {
                buffer.Append(" escape '\\'");
            }

            return buffer.ToString();
        }

        internal override Condition ConvertToQueryCondition(IDictionary<string, string> propertyPathAliasMap)
        {
            // The copy is shallow, so Op and Escape carry over unchanged. Both projections are
            // replaced, which requires both to be non-null here.
            var cloned = MemberwiseClone() as ProjectionCondition;
            cloned._lhsProjection = _lhsProjection.ConvertToQueryConditionProjection(propertyPathAliasMap);
            cloned._rhsProjection = _rhsProjection.ConvertToQueryConditionProjection(propertyPathAliasMap);
            return cloned;
        }

        /// <summary>
        /// 转换成字符串
        /// </summary>
        public override string ToString()
        {
            // Returning an empty string keeps a half-built condition printable inside a Junction's
            // ToString.
            if (this._lhsProjection == null || this._rhsProjection == null)
                return "";
            return _lhsProjection.ToString() + " " + Op+ " " + _rhsProjection.ToString();
        }
    }
}
