using VALRELIO.Runtime.EntityService.Projections;
using VALRELIO.Runtime.EntityService.Conditions;

namespace VALRELIO.Runtime.EntityService.Query
{
    /// <summary>
    /// 排序器
    /// </summary>
    public class SortLookup : EntityLookup<Sort>
    {
        /// <summary>
        /// 添加一个 "order by 表达式 asc/desc"
        /// </summary>
        public void AddSortExpression(string relationPath, string expression,
            bool isAsc, ProjectionMode mode = ProjectionMode.Include)
        {
            // Builds a sort on raw expression text, which is emitted as written after "order by".
            Sort sort = isAsc ? Sort.AscExpression(expression) : Sort.DescExpression(expression);
            AddValue(relationPath, sort, mode);
        }

        /// <summary>
        /// 添加一个排序规则，"order by propertyName asc (or desc)"
        /// </summary>
        /// <param name="relationPath">关系字段</param>
        /// <param name="propertyName">属性名，支持Property_Name,普通属性名两种形式</param>
        /// <param name="isAsc">是否升序</param>
        /// <param name="mode">查询范围，当relationPath为空时无效</param>
        public void AddSort(string relationPath, string propertyName, bool isAsc, ProjectionMode mode = ProjectionMode.Include)
        {
            // The second argument is null here. Property names may use either the Property_Name
            // form or the plain form.
            Sort sort = isAsc ? Sort.Asc(propertyName, null) : Sort.Desc(propertyName, null);
            AddValue(relationPath, sort, mode);
        }
    }
}
