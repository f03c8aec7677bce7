/*
 * Joins child conditions with "or" and renders "1=0" when there are none, so an empty disjunction
 * matches no row.
 */
namespace VALRELIO.Runtime.EntityService.Conditions
{
    /// <summary>
    /// 以or连接的组合查询条件
    /// </summary>
    internal class DisjunctionCondition : Junction
    {
        /// <summary>
        /// 无条件时的表达式
        /// </summary>
        protected override string EmptyExpression
        {
            get { return "1=0"; }
        }

        /// <summary>
        /// 连接操作符
        /// </summary>
        protected override string Op
        {
            get { return " or "; }
        }
    }
}
