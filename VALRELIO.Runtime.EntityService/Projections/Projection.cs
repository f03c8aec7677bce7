/*
 * Base for projections, each of which renders to HQL against an alias or to GSQL and is mapped
 * onto query aliases by ConvertToQueryConditionProjection. The static factories choose the
 * concrete kind.
 */
using System.Collections.Generic;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.EntityService.Projections
{
    /// <summary>
    /// 投影：属性、表达式或它们的列表，可转换为HQL和GSQL
    /// </summary>
    public abstract class Projection
    {
        internal abstract string ToHQLString(IPersistentEntityInfo entityInfo, string alias);

        internal abstract string ToGSQLString(IEntityInfo entityInfo, bool forCondition);

        internal abstract Projection ConvertToQueryConditionProjection(IDictionary<string, string> propertyPathAliasMap);

        /// <summary>
        /// 属性投影，用于条件和排序
        /// </summary>
        public static Projection New(string propertyName, string cultureKey = null)
        {
            return new SimpleProjection { PropertyName = propertyName, CultureKey = cultureKey };
        }

        /// <summary>
        /// 表达式投影，表达式原样输出
        /// </summary>
        public static Projection NewExpression(string expression)
        {
            return new ExpressionProjection { Expression = expression };
        }

        /// <summary>
        /// 选择列表中的属性投影，以属性路径（'.'换为'_'）为别名
        /// </summary>
        public static Projection NewSelectProjection(string propertyName, string cultureKey = null)
        {
            // Unlike New, this is for select lists, where each column gets an alias.
            return new SelectProjection { PropertyName = propertyName, CultureKey = cultureKey };
        }

        public static ProjectionList List()
        {
            return new ProjectionList();
        }
    }

    /// <summary>
    /// 选择列表中的属性投影
    /// </summary>
    internal class SelectProjection : SimpleProjection
    {
        internal override string ToHQLString(IPersistentEntityInfo entityInfo, string alias)
        {
            // The alias is the property path with dots replaced by underscores, so Dept.Name
            // renders as the base text followed by " as Dept_Name".
            return base.ToHQLString(entityInfo, alias) + " as " + PropertyName.Replace('.', '_');
        }
    }
}
