using System.Collections;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.EntityService.Query;
using VALRELIO.Runtime.EntityService.Projections;

namespace VALRELIO.Runtime.EntityService.Conditions
{
    /// <summary>
    /// 产生in条件
    /// </summary>
    internal class InCondition : Condition
    {
        private Projection _projection;

        /// <summary>
        /// 属性投影
        /// </summary>
        public Projection Projection
        {
            get
            {
                return _projection;
            }
            set
            {
                _projection = value;
            }
        }


        private IEnumerable    _values;

        /// <summary>
        /// 条件值
        /// </summary>
        public IEnumerable Values
        {
            get
            {
                return _values;
            }
            set
            {
                _values = value;
            }
        }        

        /// <summary>
        /// 产生HQL查询语句
        /// </summary>
        /// <param name="entityInfo">持久化实体</param>
        /// <param name="alias">别名</param>
        /// <param name="paramList">参数列表</param>
        /// <returns>HQL</returns>
        public override string ToHQLString(IPersistentEntityInfo entityInfo, string alias, ArgumentCollection paramList)
        {
            // _values is enumerated on every render; a null value list throws.
            string property = _projection.ToHQLString(entityInfo, alias);

            StringBuilder sb = new StringBuilder(100);

            List<string> paramNames = new List<string>();
            foreach(var value in _values)
            {
                // Each value becomes its own parameter, so the parameter count grows with the
                // list.
                paramNames.Add(paramList.Add(value).SqlParameterName);
            }
            if (paramNames.Count == 0)
            {
                // "in ()" is not valid SQL, and an empty list must match nothing, so 1=0 is used.
                return "1=0";
            }

            sb.Append(property)
                .Append(" in ")
                .Append("(").Append(string.Join(",",paramNames)).Append(")");

            return sb.ToString();
        }

        /// <summary>
        /// 产生SQL查询语句
        /// </summary>
        /// <param name="entityInfo">实体</param>
        /// <returns>SQL</returns>
        public override string ToGSQLString(IEntityInfo entityInfo)
        {
            string property = _projection.ToGSQLString(entityInfo, true);

            StringBuilder sb = new StringBuilder(100);

            var convertedValues = new List<string>();

            foreach (var value in _values)
            {
                // Values are inlined as literals here; see ConvertToGSqlLiteral for how each type
                // is quoted.
                convertedValues.Add(Condition.ConvertToGSqlLiteral(value));
            }
            if (convertedValues.Count == 0)
            {
                return "1=0";
            }

            sb.Append(property)
                .Append(" in (")
                .Append(string.Join(",", convertedValues))
                .Append(")");

            return sb.ToString();
        }

        internal override Condition ConvertToQueryCondition(IDictionary<string, string> propertyPathAliasMap)
        {
            // This is a shallow copy, so the clone shares the same Values. Only the projection is
            // replaced, which leaves the original condition unchanged.
            var cloned = MemberwiseClone() as InCondition;
            cloned._projection = this._projection.ConvertToQueryConditionProjection(propertyPathAliasMap);
            return cloned;
        }
    }
}
