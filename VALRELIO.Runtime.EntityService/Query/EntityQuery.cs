/*
 * Builds an HQL query over one persistent entity from a root alias derived from the entity name, a
 * list of joins, a conjunction of conditions and the sort list inherited from Query. AddJoin
 * checks each join against an alias-to-entity map, so joins must be added in order. Each join
 * refers to the root alias or to an alias that an earlier join returned. ToHQLString writes the
 * select, from, join, where and order by sections in that order, and passes the given
 * ArgumentCollection down to the conditions. Clone copies this state into a new query whose later
 * conditions go into a new outer conjunction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.EntityService.Common;
using VALRELIO.Runtime.EntityService.Conditions;

namespace VALRELIO.Runtime.EntityService.Query
{
    #region Query

    internal class EntityQuery : Query, IEntityQuery, ISortDisabled
    {
        #region Join Entry

        /// <summary>
        /// Describes one join: the link property on the referenced alias, the join type, whether
        /// the join fetches, and the alias it introduces.
        /// </summary>
        internal class JoinEntry
        {
            private string _alias;
            private bool _isFetch;

            private JoinType _joinType;
            private string _reference;

            private string _propertyName;

            public string PropertyName
            {
                get { return _propertyName; }
                set { _propertyName = value; }
            }

            /// <summary>
            /// When no alias was given, a name is generated from the entry's hash code, so it stays
            /// the same while the other fields are unchanged. For example, a hash code of -123
            /// gives "__c_123".
            /// </summary>
            public string Alias
            {
                get
                {
                    if (string.IsNullOrEmpty(_alias))
                    {
                        return "__c_" + Math.Abs(GetHashCode());
                    }
                    return _alias;
                }
                set { _alias = value; }
            }

            public JoinType JoinType
            {
                get { return _joinType; }
                set { _joinType = value; }
            }

            public bool IsFetch
            {
                get { return _isFetch; }
                set { _isFetch = value; }
            }

            public string Reference
            {
                get { return _reference; }
                set { _reference = value; }
            }

            /// <summary>
            /// Two entries count as equal when their hash codes match.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null) return false;
                if (!(obj is JoinEntry)) return false;
                return GetHashCode() == obj.GetHashCode();
            }

            /// <summary>
            /// Reference and PropertyName must be set before hashing. The alias is included only
            /// when one was assigned, so a generated alias, which is read while _alias is null,
            /// comes from the other four fields alone.
            /// </summary>
            public override int GetHashCode()
            {
                int hashCode = 29*_reference.GetHashCode();

                hashCode = 29*(hashCode + _isFetch.GetHashCode());
                hashCode = 29*(hashCode + _propertyName.GetHashCode());
                hashCode = 29*(hashCode + _joinType.GetHashCode());
                if (_alias != null)
                    hashCode = 29*(hashCode ^ _alias.GetHashCode());

                return hashCode;
            }
        }

        #endregion
    
        #region Private Class
        internal class ConditionEntry
        {
            private string _alias;
            private Condition _condition;

            internal ConditionEntry(string alias, Condition condition)
            {
                _alias = alias;
                _condition = condition;
            }

            public string Alias
            {
                get { return _alias; }
                set { _alias = value; }
            }

            public Condition Condition
            {
                get { return _condition; }
                set { _condition = value; }
            }
        }
        #endregion

        /// <summary>
        /// Top-level conjunction that every AddCondition call extends; it is rendered as the body
        /// of the where clause.
        /// </summary>
        private Junction _junction;
        private IPersistentEntityInfo _entityInfo;
        /// <summary>
        /// Joins in the order they were added; Join renders them in this same order.
        /// </summary>
        private IList<JoinEntry> _joinEntries;

        //为Join做准备
        private IDictionary<string, IPersistentEntityInfo> _map;

        private static readonly IGTPLog valrelioLogger = VALRELIOLogManager.GetLogger<EntityQuery>();
        /// <summary>
        /// Set and cleared through ISortDisabled. While it is true, the order by section is left
        /// out.
        /// </summary>
        private bool _orderDisabled;

        private string _alias;

        #region Constructors

        public Junction Junction
        {
            get { return _junction; }
        }

        internal EntityQuery(IPersistentEntityInfo entityInfo)
            : this()
        {
            _entityInfo = entityInfo;
            // The hash is cast to uint so the alias never has a minus sign; for example, a hash of
            // -1 gives "__root4294967295". The root alias is then registered in the map so that
            // joins can refer to it.
            _alias = "__root" + (uint)entityInfo.FullName.GetHashCode();
            _map.Add(Alias, _entityInfo);
            _junction = Condition.Conjunction();
        }

        /// <summary>
        /// Shared by the public constructor and Clone. It creates only the empty map and join list,
        /// so the caller must set the entity, alias and junction.
        /// </summary>
        private EntityQuery()
        {
            _map = new Dictionary<string, IPersistentEntityInfo>();
            _joinEntries = new List<JoinEntry>();
        }

        #endregion Constructors

        #region Properties

        public string Alias
        {
            get { return _alias; }
        }

        public new IPersistentEntityInfo Entity
        {
            get { return (IPersistentEntityInfo)base.Entity;  }
        }

        #endregion

        #region IEntityQuery Members

        void IEntityQuery.AddCondition(Condition condition)
        {
            AddCondition(condition);
        }

        #endregion
        #region ISortDisabled Members

        void ISortDisabled.DisableSorts()
        {
            _orderDisabled = true;
        }

        void ISortDisabled.EnableSorts()
        {
            _orderDisabled = false;
        }
        #endregion
        /// <summary>
        /// Returns the new join's alias, which is generated when alias is null or empty. Reference
        /// must already be a key in the alias map, and propertyName must name a link property of
        /// that entity; otherwise the error is logged and a VALRELIODasException is thrown. Both
        /// checks run before anything is stored, so a failed call leaves the query unchanged. The
        /// link's opposite entity is registered under the new alias so that later joins can chain
        /// from it, and reusing an alias makes Dictionary.Add throw.
        /// </summary>
        public string AddJoin(string propertyName, JoinType joinType,
                              string reference, string alias = null, bool isFetch = false)
        {
            JoinEntry join = new JoinEntry();
            join.PropertyName = propertyName;
            join.JoinType = joinType;
            join.IsFetch = isFetch;
            join.Reference = reference;
            join.Alias = alias;

           
            IPersistentEntityInfo refEntity;
            //必须存在应用实体
            if (!_map.TryGetValue(reference, out refEntity))
            {
                valrelioLogger.WriteTraceLog(LogLevel.Error, "在查询实体中没有找到相应实体");
                throw new VALRELIODasException(DasErrorCode.CANNOT_FIND_REFERENCE_ENTITY_IN_ENTITY_QUERY,
                    Entity.FullName, reference);
            }

            //引用实体中必须存在指定属性
            ILinkPropertyInfo linkProperty = refEntity[join.PropertyName] as ILinkPropertyInfo;
            if (linkProperty == null)
            {
                valrelioLogger.WriteTraceLog(LogLevel.Error, "没有找到实体中对应的属性");
                throw new VALRELIODasException(DasErrorCode.CANNOT_FIND_PROPERTY_PROPERTY_IN_ENTITY,
                                          refEntity.FullName, join.PropertyName);
            }
            //否则可以放置连接点
            _map.Add(join.Alias, linkProperty.OppositeEntity);
            _joinEntries.Add(join);
            return join.Alias;
        }

        #region Override Methods
        public override ArgumentCollection CreateArguments()
        {
            return NewArguments();
        }

        /// <summary>
        /// The ":" prefix and empty suffix give placeholders in HQL named-parameter form, such as
        /// ":P0".
        /// </summary>
        public static ArgumentCollection NewArguments()
        {
            return new ArgumentCollection(":","");
        }
        /// <summary>
        /// The database name is pushed into the condition tree before any section is rendered. The
        /// sections are then appended in a fixed order, each starting on a new line.
        /// </summary>
        public string ToHQLString(ArgumentCollection paramList)
        {
            _junction.DatabaseName = DatabaseName;

            StringBuilder strHQL = new StringBuilder();
            Select(strHQL);
            From(strHQL);
            Join(strHQL);
            Where(strHQL, paramList);
            Orderby(strHQL);
            return strHQL.ToString();
            
        }
        protected override IEntityInfo GetEntity()
        {
            return _entityInfo;
        }
        #endregion
        #region IQuery 成员

        public void AddCondition(Condition condition)
        {
            _junction.Add(condition);
        }

        #endregion

        #region private methods
        private void Select(StringBuilder strHQL)
        {
            strHQL.Append(" select ");
            // Without a projection, only the root alias is selected, which returns whole entities.
            if (Projection != null)
            {
                strHQL.Append(Projection.ToHQLString(Entity, Alias));
            }
            else
            {
                strHQL.Append(Alias);
            }
        }

        private void From(StringBuilder strHQL)
        {
            strHQL.Append("\r\n");
            strHQL.Append(" from ");
            strHQL.Append(_entityInfo.FullName);
            strHQL.Append(" as " + Alias);
        }

        /// <summary>
        /// Each join renders on its own indented line as the join keywords, an optional "fetch",
        /// then reference.linkName as alias. The parent entity is looked up by the entry's
        /// reference, which AddJoin has already checked.
        /// </summary>
        private void Join(StringBuilder strHQL)
        {

            foreach (JoinEntry entry in _joinEntries)
            {
                IPersistentEntityInfo parentEntity = _map[entry.Reference];
                ILinkPropertyInfo link = parentEntity[entry.PropertyName] as ILinkPropertyInfo;
                strHQL.Append("\r\n\t");
                strHQL.Append(ConvertJoinType.Convert(entry.JoinType));
                strHQL.Append(" ");
                if (entry.IsFetch)
                {
                    strHQL.Append("fetch ");
                }
                strHQL.Append(entry.Reference).Append(".");
                strHQL.Append(link.Name);
                strHQL.Append(" as ").Append(entry.Alias);
            }
        }

        /// <summary>
        /// The where keyword is always written, and the rendered junction supplies the whole clause
        /// body.
        /// </summary>
        private void Where(StringBuilder strHQL, ArgumentCollection paramList)
        {
            strHQL.Append("\r\n");
            strHQL.Append(" where ");
            strHQL.Append(_junction.ToHQLString(Entity, Alias, paramList));
        }

        /// <summary>
        /// Sorts are joined with a bare comma. The section is skipped when sorts are disabled or
        /// the list is empty.
        /// </summary>
        private void Orderby(StringBuilder strHQL)
        {
            if (_orderDisabled) return;
            if (_sorts.Count > 0)
            {
                strHQL.Append("\r\n");
                strHQL.Append(" order by ");
                for (int i = 0; i < _sorts.Count; i++)
                {
                        Sort sort = _sorts[i];
                        strHQL.Append(sort.ToHQLString(Entity, Alias));
                        if (i != _sorts.Count - 1)
                        {
                            strHQL.Append(",");
                        }
       
                }
            }
        }
        #endregion

        /// <summary>
        /// Join entries and sorts are added to the new lists as the same objects, and the map
        /// entries are copied one by one. The clone's junction is a new conjunction whose member is
        /// the original junction, so conditions added to the clone go into that new conjunction and
        /// the original query's junction is not extended by them.
        /// </summary>
        public IEntityQuery Clone()
        {
            EntityQuery result = new EntityQuery();
            foreach (JoinEntry entry in _joinEntries)
            {
                result._joinEntries.Add(entry);
            }
            foreach (KeyValuePair<string, IPersistentEntityInfo> item in _map)
            {
                result._map.Add(item);
            }
            foreach (Sort sort in _sorts)
	        {
                result._sorts.Add(sort);
	        }
            result._entityInfo = _entityInfo;
            result._junction = Condition.Conjunction().Add(_junction);
            result._orderDisabled = _orderDisabled;
            result._alias = _alias;
            result.DatabaseName = DatabaseName;

            return result;
        }
    }

    /// <summary>
    /// Maps a JoinType to its HQL keywords; any other value gives an empty string.
    /// </summary>
    public static class ConvertJoinType
    {
        public static string Convert(JoinType joinType)
        {
            switch (joinType)
            {
                case JoinType.LeftJoin:
                    return "left join";
                case JoinType.InnerJoin:
                    return "inner join";
                case JoinType.RightJoin:
                    return "right join";

            }
            return "";
        }
    }
    #endregion
}
