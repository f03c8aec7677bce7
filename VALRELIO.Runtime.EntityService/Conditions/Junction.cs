/*
 * Base for conditions that combine a list of child conditions with one connecting operator
 * supplied by a subclass. Children are added through Add, and both the HQL and SQL renderers share
 * ToSql. ToSql wraps the joined child text in parentheses, or falls back to EmptyExpression when
 * the list is empty. Setting DatabaseName pushes the value down to every child.
 * ConvertToQueryCondition builds a copy whose list holds the converted children.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using VALRELIO.Runtime.Metadata;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.EntityService.Query;

namespace VALRELIO.Runtime.EntityService.Conditions
{
    /// <summary>
    /// 组合查询条件，包括交（and）和并（or）
    /// </summary>
    [Serializable]
    public abstract class Junction : Condition
    {
        /// <summary>
        /// Junction为空表达式
        /// </summary>
        protected abstract string EmptyExpression { get; }
        /// <summary>
        /// 连接操作操作符
        /// </summary>
        protected abstract String Op { get; }

        /// <summary>
        /// 向Junction中添加Condition
        /// </summary>
        public Junction Add(Condition condition)
        {
            // Null is ignored, so callers can pass an optional condition. Returning this lets
            // calls be chained.
            if (condition!= null)
            {
                this.conditions.Add(condition);
            }
            return this;
        }

        internal override string DatabaseName
        {
            get
            {
                return null;
            }
            // The setter only forwards the name to each child; nothing is stored on the junction
            // itself.
            set
            {
                if (this.conditions.Count > 0)
                {
                    this.conditions.ForEach((c) => { c.DatabaseName = value; });
                }
            }
        }        

        private List<Condition> conditions = new List<Condition>();

        /// <summary>
        /// 无参构造
        /// </summary>
        protected Junction() {}

        internal override Condition ConvertToQueryCondition(IDictionary<string, string> propertyPathAliasMap)
        {
            Junction cloned = MemberwiseClone() as Junction;
            var list = conditions;
            // The clone needs its own list. MemberwiseClone would otherwise leave it sharing the
            // original list, and the converted children would be appended to the original.
            cloned.conditions = new List<Condition>();
            for (int i = 0; i < list.Count; i++)
            {
                cloned.Add(list[i].ConvertToQueryCondition(propertyPathAliasMap));
            }
            return cloned;
        }

        /// <summary>
        /// 产生HQL查询语句
        /// </summary>
        /// <param name="entityInfo">持久化实体</param>
        /// <param name="alias">别名</param>
        /// <param name="paramList">参数列表</param>
        /// <returns>返回HQL查询语句</returns>
        public override String ToHQLString(IPersistentEntityInfo entityInfo, string alias, ArgumentCollection paramList)
        {
            return ToSql(condition => condition.ToHQLString(entityInfo, alias, paramList));
        }

        /// <summary>
        /// 用于产生SQL条件
        /// </summary>
        /// <param name="entityInfo">实体</param>
        /// <returns>返回SQL查询语句</returns>
        public override String ToGSQLString(IEntityInfo entityInfo)
        {
            return ToSql(condition => condition.ToGSQLString(entityInfo));
        }

        private string ToSql(Func<Condition, string> callback)
        {
            if (conditions.Count == 0)
            {
                return EmptyExpression;
            }

            StringBuilder buffer = new StringBuilder();
            buffer.Append("(");

            // Every child except the last is followed by the operator. For example, three children
            // A, B and C produce A, operator, B, operator, C inside one pair of parentheses.
            for (int i = 0; i < conditions.Count - 1; i++)
            {
                buffer.Append(callback(conditions[i])).Append(" ").Append(Op).Append(" ");
            }

            buffer.Append(callback(conditions[conditions.Count - 1]));
            buffer.Append(")");
            return buffer.ToString();
        }

        /// <summary>
        /// 转换成字符串
        /// </summary>
        public override string ToString()
        {
            // Unlike ToSql, an empty list gives "()" here rather than EmptyExpression.
            return '(' + string.Join(Op, conditions.Select(criterion => criterion.ToString()).ToArray()) + ')';
        }
    }
}
