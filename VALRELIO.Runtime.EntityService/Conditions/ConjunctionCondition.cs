/*
 * Joins child conditions with "and" and renders "1=1" when there are none, so an empty conjunction
 * matches every row.
 */
namespace VALRELIO.Runtime.EntityService.Conditions
{
    /// <summary>
    /// 以and连接的组合查询条件
    /// </summary>
    internal class ConjunctionCondition : Junction
    {
        /// <summary>
        /// 无条件时的表达式
        /// </summary>
        protected override string EmptyExpression
        {
            get { return "1=1"; }
        }

        /// <summary>
        /// 连接操作符
        /// </summary>
        protected override string Op
        {
            get { return " and "; }
        }
    }
}
