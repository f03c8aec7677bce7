/*
 * Renders a comparison of one projection with one value as projection, operator and value joined
 * with no spacing added, so Op must carry any spaces or keywords it needs. In HQL the value is
 * bound through the parameter collection. In GSQL it is written as a literal, wrapped in #{ } by
 * the base class and left bare by the key subclass, which overrides only GSqlValue.
 */
using System.Collections.Generic;
using System.Text;
using VALRELIO.Runtime.EntityService.Projections;
using VALRELIO.Runtime.EntityService.Query;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.EntityService.Conditions
{
    /// <summary>
    /// 属性与值的比较：proj op 值，HQL中值为参数，GSQL中值为 #{字面量} 占位符
    /// </summary>
    internal class SimpleCondition : Condition
    {
        public Projection Projection { get; set; }

        public object Value { get; set; }

        public string Op { get; set; }

        public bool Escape { get; set; }

        public override string ToHQLString(IPersistentEntityInfo entityInfo, string alias, ArgumentCollection paramList)
        {
            StringBuilder buffer = new StringBuilder(100);
            // If the projection renders as "e.Age" and Op is " > ", the result is "e.Age > "
            // followed by the name returned for the newly added parameter.
            buffer.Append(Projection.ToHQLString(entityInfo, alias)).Append(Op).Append(paramList.Add(Value).SqlParameterName);
            if (Escape)
            {
                // Appends an SQL escape clause naming backslash as the escape character, as used
                // after a LIKE pattern.
                buffer.Append(" escape '\\'");
            }
            return buffer.ToString();
        }

        public override string ToGSQLString(IEntityInfo entityInfo)
        {
            StringBuilder buffer = new StringBuilder(100);
            buffer.Append(Projection.ToGSQLString(entityInfo, true)).Append(Op).Append(GSqlValue());
            if (Escape)
            {
                buffer.Append(" escape '\\'");
            }
            return buffer.ToString();
        }

        protected virtual string GSqlValue()
        {
            return "#{" + ConvertToGSqlLiteral(Value) + "}";
        }

        internal override Condition ConvertToQueryCondition(IDictionary<string, string> propertyPathAliasMap)
        {
            // MemberwiseClone copies Value, Op and Escape and keeps the concrete type, so a
            // KeySimpleCondition clones as one. Only the projection is replaced, and the original
            // condition is left untouched.
            SimpleCondition cloned = (SimpleCondition)MemberwiseClone();
            cloned.Projection = Projection.ConvertToQueryConditionProjection(propertyPathAliasMap);
            return cloned;
        }

        public override string ToString()
        {
            return Projection + Op + Value;
        }
    }

    /// <summary>
    /// 主键条件：转成GSQL时不加 #{} 占位符
    /// </summary>
    internal class KeySimpleCondition : SimpleCondition
    {
        protected override string GSqlValue()
        {
            return ConvertToGSqlLiteral(Value);
        }
    }
}
