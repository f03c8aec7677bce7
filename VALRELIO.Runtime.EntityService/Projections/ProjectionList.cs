/*
 * Groups several projections into one comma-separated select list. Add appends an element and
 * returns the list for chaining, and Contains looks up plain property selections by name. Both
 * renderers join the rendered elements with ", ". Conversion produces a copy with its own new list
 * of converted elements, which leaves the original list untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.EntityService.Projections
{
    /// <summary>
    /// ProjectionList
    /// </summary>
    public class ProjectionList : Projection
    {
        private IList<Projection> _elements;

        internal ProjectionList()
        {
            _elements = new List<Projection>();
        }

        /// <summary>
        /// 增加一个映射
        /// </summary>
        /// <param name="proj">IProjection</param>
        /// <returns></returns>
        public ProjectionList Add(Projection proj)
        {
            _elements.Add(proj);
            return this;
        }

        /// <summary>
        /// 集合大小
        /// </summary>
        public int Count { get { return _elements.Count; } }

        /// <summary>
        /// 是否包含项目
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public bool Contains(string propertyName)
        {
            // Only SelectProjection elements are checked, by exact string comparison of
            // PropertyName. Other projection kinds never match.
            foreach (var proj in _elements)
            {
                SelectProjection sp = proj as SelectProjection;
                if (sp != null && sp.PropertyName == propertyName)
                    return true;
            }
            return false;
        }

        public Projection this[int index]
        {
            get { return _elements[index]; }
        }

        internal override string ToHQLString(IPersistentEntityInfo entityInfo, string alias)
        {
            string result = ToSql((projection) => projection.ToHQLString(entityInfo, alias));
            // An empty list selects the root alias itself, that is, the whole entity, instead of
            // producing an empty select clause.
            if (result == "")
            {
                return alias;
            }
            return result;
        }

        internal override string ToGSQLString(IEntityInfo entityInfo, bool forCondition)
        {
            // Each element is rendered with forCondition false, whatever value was passed in. An
            // empty list yields an empty string.
            return ToSql((projection) => projection.ToGSQLString(entityInfo, false));
        }

        internal override Projection ConvertToQueryConditionProjection(IDictionary<string, string> propertyPathAliasMap)
        {
            ProjectionList clone = MemberwiseClone() as ProjectionList;
            IList<Projection> projections = _elements;

            clone._elements = new List<Projection>();
            for (int i = 0; i < projections.Count; i++)
            {
                clone._elements.Add(projections[i].ConvertToQueryConditionProjection(propertyPathAliasMap));

            }

            return clone;
        }

        /// <summary>
        /// Example: elements rendering as "a.Id" and "a.Name" produce "a.Id, a.Name".
        /// </summary>
        private string ToSql(Func<Projection, string> callback)
        {
            if (_elements.Count == 0)
            {
                return "";
            }
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < _elements.Count; i++)
            {
                Projection projection = this[i];
                if (i > 0)
                    result.Append(", ");
                result.Append(callback(projection));
            }
            return result.ToString();
        }

        public override string ToString()
        {
            return _elements.ToString();
        }
    }
}
