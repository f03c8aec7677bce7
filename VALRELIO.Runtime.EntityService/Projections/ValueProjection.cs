/*
 * Wraps a constant value as a projection. Condition conversion returns the same instance, and GSQL
 * output turns the value into a literal through Condition.ConvertToGSqlLiteral. HQL rendering
 * throws NotSupportedException, and ToString gives an empty string for null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using VALRELIO.Runtime.EntityService.Conditions;
using VALRELIO.Runtime.Metadata.Model.Entity;


namespace VALRELIO.Runtime.EntityService.Projections
{
    /// <summary>
    /// 值的投射
    /// </summary>
    [DebuggerDisplay("{Value}")]
    internal class ValueProjection : Projection
    {
        #region 字段
        private object _value;
        #endregion
        #region 属性
        public object Value { get => _value; set => _value = value; }
        #endregion
        #region 方法
        internal override Projection ConvertToQueryConditionProjection(IDictionary<string, string> propertyPathAliasMap)
        {
            // A constant has no property path to remap, so the alias map is ignored.
            return this;
        }

        internal override string ToHQLString(IPersistentEntityInfo entityInfo , string alias)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 转换为GSQL表达式
        /// </summary>
        /// <param name="entityInfo"></param>
        /// <param name="forCondition"></param>
        /// <returns></returns>
        internal override string ToGSQLString(IEntityInfo entityInfo, bool forCondition)
        {
            // The assertion only runs in debug builds; otherwise a null value goes on to
            // ConvertToGSqlLiteral.
            Debug.Assert(this._value != null, "值不能为null");
            return Condition.ConvertToGSqlLiteral(this._value);
        }

        public override string ToString()
        {
            return this._value == null ? "" : this._value.ToString();
        }
        #endregion
    }
}
