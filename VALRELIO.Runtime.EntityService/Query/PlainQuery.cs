/*
 * Query over a query-entity definition whose text is assembled as parameters for a named SQL map
 * statement. Callers set the condition, projection, sorts and dynamic SQL fragments.
 * BuildParameter then fills an ArgumentCollection in a fixed order: stored dynamic parameters, the
 * select list, the where text, the sort text and the row limit. The select and join fragments go
 * into ParamCollection as soon as they are set. The where and sort fragments stay in fields until
 * BuildParameter merges them with the condition and the sorts.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using VALRELIO.Runtime.Metadata;
using VALRELIO.Runtime.Metadata.Model.Query;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.EntityService.Conditions;
using VALRELIO.Runtime.EntityService.Projections;
using VALRELIO.Runtime.EntityService.Common;
using VALRELIO.Runtime.EntityService.Sql.Meta2IBM.IBM;
using VALRELIO.Runtime.Core;

namespace VALRELIO.Runtime.EntityService.Query
{
    internal class PlainQuery : Query, IPlainQuery, IQueryEntityExtendInitializer
    {
        /// <summary>
        /// 条件对象
        /// </summary>
        private Condition _condition;

        /// <summary>
        /// Stores the metadata that GetEntity returns, so Entity and every clause builder read this
        /// object.
        /// </summary>
        internal PlainQuery(IQueryEntityInfo entityInfo)
        {
            _entityInfo = entityInfo;
        }

        #region IPlainQuery 成员

        /// <summary>
        /// 条件
        /// </summary>
        public Condition Condition
        {
            get
            {
                return _condition;
            }
            set
            {
                _condition = value;
            }
        }

        /// <summary>
        /// 描述对象中的实体元数据
        /// <para>没有采用和实体查询一样的Entity属性。这样做的目的是避免影响写操作</para>
        /// </summary>
        public new IQueryEntityInfo Entity
        {
            // Casts the base Entity, which comes from GetEntity and is therefore the
            // IQueryEntityInfo passed to the constructor.
            get { return (IQueryEntityInfo)base.Entity; }
        }

        private string               _dynamicSelect;
        private string               _dynamicJoin;
        private string               _dynamicWhere;
        private string               _dynamicSort;
        /// <summary>
        /// Holds the dynamic select and join fragments plus any extra parameters, and
        /// SetParamCollection copies every entry into the argument list.
        /// </summary>
        private Dictionary<string,object> _paramCollection = new Dictionary<string, object>();
        private IQueryEntityInfo _entityInfo;
        private string               _queryPermissionJoinSnippet;

        /// <summary>
        /// 动态选择的列
        /// </summary>
        public string DynamicSelect
        {
            set 
            {
                _dynamicSelect = value;
                // Recorded under the same name that ToDynamicGSQLSelectClause uses when a
                // projection is set. In that case both entries are added to the argument list, and
                // this one is added first.
                AddDynamicParam(SqlMapNodeName.DynamicSelect, value);
            }
        }

        /// <summary>
        /// 动态连接的语句
        /// </summary>
        public string DynamicJoin
        {
            set 
            {
                _dynamicJoin = value;
                AddDynamicParam(SqlMapNodeName.DynamicJoin, value);
            }
        }

        /// <summary>
        /// 动态条件语句 
        /// </summary>
        public string DynamicWhere
        {
            set 
            {
                // Only stored here; ToDynamicGSQLWhereClause combines it with the condition text.
                _dynamicWhere = value;
            }
        }

        /// <summary>
        /// 动态排序语句
        /// </summary>
        public string DynamicSort
        {
            get { return _dynamicSort; }
            set { _dynamicSort = value; }
        }

        private void AddDynamicParam(string name, string value)
        {
            // An earlier value under the same name is replaced, so setting DynamicSelect twice
            // keeps only the last fragment.
            if (_paramCollection.ContainsKey(name))
            {
                _paramCollection[name] = value;
            }
            else
            {
                _paramCollection.Add(name, value);
            }
        }

        /// <summary>
        /// The explicit interface member forwards to the public property, so both views share one
        /// field.
        /// </summary>
        Condition IPlainQuery.Condition
        {
            get
            {
                return this.Condition;
            }
            set
            {
                this.Condition = value;
            }
        }
        /// <summary>
        /// 动态参数
        /// </summary>
        public Dictionary<string, object> ParamCollection
        {
            get { return _paramCollection; }
            // Replacing the dictionary drops any select or join fragments already recorded. A null
            // value is skipped by SetParamCollection.
            set { _paramCollection = value; }
        }

        /// <summary>
        /// 构建一组参数
        /// </summary>
        public void BuildParameter(ArgumentCollection paramList)
        {
            SetParamCollection(paramList);
            this.ToDynamicGSQLSelectClause(paramList);

            this.ToDynamicGSQLWhereClause(paramList);
            this.ToDynamicGSQLSortClause(paramList);
            this.SetTotalCountParam(paramList);
        }

        /// <summary>
        /// SQLMap节点名
        /// </summary>
        public string NamedGSqlId
        {
            get
            {
                return SqlMapNodeName.FullIbatisSelectId(this.Entity);
            }
        }

        /// <summary>
        /// CreateArguments
        /// </summary>
        public override ArgumentCollection CreateArguments()
        {
            return new ArgumentCollection("#", "#");
        }

        #endregion

        string IQueryEntityExtendInitializer.QueryJoinSnippet
        {
            get
            {
                return _queryPermissionJoinSnippet;
            }
            set
            {
                _queryPermissionJoinSnippet = value;
            }
        }

        #region Query Override
        /// <summary>
        /// GetEntity
        /// </summary>
        protected override IEntityInfo GetEntity()
        {
            return _entityInfo;
        }
        #endregion

        private void SetTotalCountParam(ArgumentCollection paramList)
        {
            // A zero or negative limit adds no total-count parameter.
            if (this.MaxResultCount <= 0) return;

            paramList.Add(SqlMapNodeName.TotoalCount, this.MaxResultCount);
        }


        private void ToDynamicGSQLSelectClause(ArgumentCollection paramList)
        {
            StringBuilder sbSelect = new StringBuilder(500);
            // With a ProjectionList, the selected columns come first. Every other entity property
            // then gets a null column, so the result still carries one column per property.
            if (Projection is ProjectionList)
            {
                ProjectionList projectionList = Projection as ProjectionList;

                sbSelect.Append(Projection.ToGSQLString(this.Entity, false));

                foreach (var p in this.Entity.Properties)
                {
                    // Properties already in the list are skipped, so no column appears twice.
                    bool added = projectionList.Contains(p.Name);
                    if (added) continue;
                    
                    // The comma is added only when text precedes it, so an empty projection string
                    // lets the first null column start the list.
                    if (sbSelect.Length != 0) { sbSelect.Append(","); }

                    sbSelect.Append(AppendNullPropertyValue(p));
                }

                paramList.Add(SqlMapNodeName.DynamicSelect, sbSelect.ToString());
                return;
            }
            else if (this.Projection is SelectProjection)
            {
                SelectProjection selectProjection = Projection as SelectProjection;
                sbSelect.Append(Projection.ToGSQLString(this.Entity, false));

                foreach (var p in this.Entity.Properties)
                {
                    // Only the one selected property is excluded. For example, selecting Name from
                    // Id, Name and Code gives the Name text followed by null columns for Id and
                    // Code.
                    if (p.Name != selectProjection.PropertyName)
                    {
                        if (sbSelect.Length != 0) { sbSelect.Append(","); }
                        sbSelect.Append(AppendNullPropertyValue(p));
                    }
                }
                paramList.Add(SqlMapNodeName.DynamicSelect, sbSelect.ToString());
            }


            // With any other projection, including null, no select parameter is added.
            return;
        }


        private StringBuilder AppendNullPropertyValue(VALRELIO.Runtime.Metadata.Model.Entity.IPropertyInfo property)
        {
            string columnName=""; 
            if (property is IPersistentPropertyInfo)
             {
                 IPersistentPropertyInfo p = property as IPersistentPropertyInfo;
                 columnName = p.ColumnName;
             }
            else if (property is IQueryPropertyInfo )
             {
                 IQueryPropertyInfo p = property as IQueryPropertyInfo;
                 columnName = p.ColumnName;
             }
            else if (property is ILinkPropertyInfo )
             {
                 ILinkPropertyInfo p = property as ILinkPropertyInfo;
                 columnName = p.ColumnName;
             }
            StringBuilder sbselect = new StringBuilder();

            // Multilingual properties need one column per supported culture. For example, column
            // NAME with cultures en and fr gives " null as NAME_en, null as NAME_fr".
            if (property.IsMultilingual)
            {
                for (int i = 0; i < SystemInfo.Instance.SupportedCultureKeys.Length; i++)
                {
                    if (i > 0)
                    {
                        sbselect.Append(",");
                    }

                    sbselect.Append(" null as " + columnName + "_" + SystemInfo.Instance.SupportedCultureKeys[i]);
                }
            }
            else
            {
                sbselect.Append(" null as " + columnName);
            }

            return sbselect;
        }

        private void ToDynamicGSQLSortClause(ArgumentCollection paramList)
        {
            StringBuilder sbSort = new StringBuilder();
            string gSortString = "";

            // Each sort is rendered against the query entity, and the pieces are joined with
            // commas in the order they were added.
            for (int i = 0; i < _sorts.Count; i++)
            {
                if (i > 0)
                {
                    sbSort.Append(",");
                }

                sbSort.Append(_sorts[i].ToGSQLString(this.Entity));
            }

            if (this._sorts.Count > 0)
            {
                gSortString = sbSort.ToString();
            }

            if (!string.IsNullOrEmpty(gSortString) || !string.IsNullOrEmpty(this._dynamicSort))
            {
                string SQLSortString;

                // Generated sorts come before the dynamic sort text, so "NAME asc" and "CODE desc"
                // give "NAME asc , CODE desc". With neither, no sort parameter is added.
                if (!string.IsNullOrEmpty(gSortString) && !string.IsNullOrEmpty(this._dynamicSort))
                {
                    SQLSortString = gSortString + " , " + this._dynamicSort;
                }
                else
                {
                    SQLSortString = (string.IsNullOrEmpty(gSortString) ? "" : gSortString)
                                  + (string.IsNullOrEmpty(this._dynamicSort) ? "" : this._dynamicSort);
                }

                paramList.Add(SqlMapNodeName.DynamicSort, SQLSortString);
            }
        }

        private void SetParamCollection(ArgumentCollection paramList)
        {
            // A caller can set ParamCollection to null, in which case nothing is copied.
            if (_paramCollection == null)
            {
                return;
            }

            foreach (var item in _paramCollection)
            {
                paramList.Add(item.Key, item.Value);
            }
        }

        private void ToDynamicGSQLWhereClause(ArgumentCollection paramList)
        {
            var condition = this.Condition;

            string gConditionString = null;

            if (condition != null)
            {
                // The query's database name is pushed into the condition tree before rendering,
                // and a Junction forwards it to its children.
                condition.DatabaseName = this.DatabaseName;
                gConditionString = condition.ToGSQLString(this.Entity);
            }
           
            if (!string.IsNullOrEmpty(gConditionString) || !string.IsNullOrEmpty(this._dynamicWhere))
            {
                string SQLWhereString;

                if (!string.IsNullOrEmpty(gConditionString) && !string.IsNullOrEmpty(this._dynamicWhere))
                {
                    // Both parts are parenthesised so that an "or" inside either cannot bind
                    // across them. For example, "A or B" and "C" give "(A or B) and (C)".
                    SQLWhereString = "(" + gConditionString + ") and (" + this._dynamicWhere + ")";
                }
                else
                {
                    SQLWhereString = (string.IsNullOrEmpty(gConditionString) ? "" : gConditionString)
                                   + (string.IsNullOrEmpty(this._dynamicWhere) ? "" : this._dynamicWhere);
                }

                // The combined where text passes through NamedSqlUtils.NamedSqlEscapeInvalidChars
                // before being added; the sort text has no such step.
                SQLWhereString = VALRELIO.Runtime.NamedSql.NamedSqlUtils.NamedSqlEscapeInvalidChars(SQLWhereString);

                paramList.Add(SqlMapNodeName.DynamicWhere, SQLWhereString);
            }
        }

    }
}
