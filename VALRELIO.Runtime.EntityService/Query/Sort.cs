using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.EntityService.Projections;
using VALRELIO.Runtime.Metadata.Model.Query;

namespace VALRELIO.Runtime.EntityService.Query
{
    /// <summary>
    /// 表示查询结果的排序
    /// </summary>
    public sealed class Sort
    {
        private bool _ascending;
        private Projection _projection;

        /// <summary>
        /// Private, so a sort can only be created through the Asc/Desc factory methods.
        /// </summary>
        private Sort(Projection projection, bool ascending)
        {
            _projection = projection;
            _ascending = ascending;
        }

        /// <summary>
        /// 创建表达式升序排序
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public static Sort AscExpression(string expression)
        {
            return new Sort(Projection.NewExpression(expression), true);
        }

        /// <summary>
        /// 创建表达式降序排序
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public static Sort DescExpression(string expression)
        {
            return new Sort(Projection.NewExpression(expression), false);

        }

        /// <summary>
        /// 创建排序
        /// </summary>
        /// <param name="propertyName">排序字段，支持实体的属性路径，也支持[Property_Name]</param>
        public static Sort Asc(string propertyName, string cultureKey = null)
        {
            return new Sort(Projection.New(propertyName, cultureKey), true);
        }
        /// <summary>
        /// 创建排序
        /// </summary>
        /// <param name="propertyName">排序字段，支持实体的属性路径，也支持[Property_Name]</param>
        public static Sort Desc(string propertyName, string cultureKey = null)
        {
            return new Sort(Projection.New(propertyName, cultureKey), false);
        }

        /// <summary>
        /// The HQL form appends the direction once, without splitting the projection.
        /// </summary>
        internal string ToHQLString(IPersistentEntityInfo entityInfo, string alias)
        {
            string proj = _projection.ToHQLString(entityInfo, alias);
            string sort = _ascending ? " asc" : " desc";

            return proj + sort;
        }

        internal string ToGSQLString(IQueryEntityInfo queryInfo)
        {
            string proj = _projection.ToGSQLString(queryInfo, true);
            string sort = _ascending ? " asc" : " desc";

            // A projection can render to several comma-separated expressions, and each one needs
            // its own direction. Splitting only at parenthesis depth zero keeps commas inside
            // function calls intact. "A,ISNULL(B,0)" with descending gives "A desc, ISNULL(B,0)
            // desc".
            if (proj.Contains(','))
            {
                List<string> parts = new List<string>();
                int depth = 0, start = 0;
                for (int i = 0; i < proj.Length; i++)
                {
                    depth += proj[i] == '(' ? 1 : proj[i] == ')' ? -1 : 0;
                    if (proj[i] == ',' && depth == 0)
                    {
                        parts.Add(proj.Substring(start, i - start));
                        start = i + 1;
                    }
                }
                parts.Add(proj.Substring(start));
                StringBuilder stb = new StringBuilder();
                for (int i = 0; i < parts.Count; i++)
                {
                    if (i > 0) stb.Append(", ");
                    stb.Append(parts[i]).Append(sort);
                }
                return stb.ToString();
            }
            return proj + sort;
        }
    }
}
