/*
 * Turns one query entity's metadata into an iBATIS sqlMap document. The document holds a root
 * sqlMap element, type aliases for the entity and the callback type handlers, a result map that
 * maps each visible property to its column, and three select statements. Translate runs these
 * steps in order on the context's document, and the result map id it computes is shared by the
 * main and paged selects. The SQL text comes from GSqlBuilder, with dynamic iBATIS tags spliced
 * around its select, from, where and order by parts. Callers then add joins, conditions, sorting,
 * row limits and paging through named parameters.
 */
#region usings

using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Metadata.Model.Query;
using VALRELIO.Runtime.Metadata.Model.Query.SelectBuilder;

using Ibatis = VALRELIO.Runtime.EntityService.Ibatis;

#endregion

namespace VALRELIO.Runtime.EntityService.Sql.Meta2IBM.IBM
{
    internal class QueryEntityTranslator
    {
        #region 常量

        /// <summary>
        /// Qualified type names that SetAliasNode writes as the type of each callback alias.
        /// </summary>
        private static readonly string MultilingualStringCallbackTypeName = RuntimeResolver.CreateQualifiedName(typeof (Ibatis.TypeHandlers.MultilingualStringCallback));

        private static readonly string GDOEnumCallbackTypeName = RuntimeResolver.CreateQualifiedName(typeof (Ibatis.TypeHandlers.GDOEnumCallback));

        private static readonly string DataDictCallbackTypeName = RuntimeResolver.CreateQualifiedName(typeof (Ibatis.TypeHandlers.DataDictCallback));

        private static readonly string StringListCallbackTypeName = RuntimeResolver.CreateQualifiedName(typeof (Ibatis.TypeHandlers.StringListCallback));

        /// <summary>
        /// Short names used both as typeAlias aliases and as typeHandler values on result nodes.
        /// </summary>
        private const string MultilingualStringCallback = "MultilingualStringCallback";
        private const string GDOEnumCallback = "GDOEnumCallback";
        private const string DecimalDoubleCallback = "DecimalDouble";
        private const string DataDictCallback = "DataDictCallback";
        private const string StringListCallback = "StringListCallback";
        /// <summary>
        /// Tag name of the iBATIS element that emits its body only when the named key is present in
        /// the parameter dictionary.
        /// </summary>
        private const string _isPropertyAvailableElement = "isPropertyAvailable";
        #endregion

        private readonly IBMTranslateContext _context;
        private readonly IQueryEntityInfo _entity;

        #region 构造

        public QueryEntityTranslator(IQueryEntityInfo entity, IBMTranslateContext context)
        {
            this._entity = entity;
            this._context = context;
        }

        #endregion

        /// <summary>
        /// Calls the three node builders in a fixed order, so alias, resultMaps and statements
        /// appear in that order under sqlMap. The root is appended straight to the document, and
        /// XmlDocument accepts only one root element, so each document can be translated only once.
        /// </summary>
        internal void Translate()
        {
            String namespac = "";
            // The entity's full name serves as both the alias and its type, so the result map's
            // class attribute resolves to that same name.
            String alias = ((IRootMetadataObject) this._entity).FullName;
            string type = ((IRootMetadataObject)this._entity).FullName;
            IQueryPropertyInfo[] allProperties = this._entity.GetAllQueryProperties();
            string resultmapId = SqlMapNodeName.IbatisResultmapId(this._entity);
            string selectId = SqlMapNodeName.IbatisSelectId(this._entity);
            XmlDocument doc = this._context.Document;
            XmlElement sqlMapRoot = doc.CreateElement("sqlMap");
            doc.AppendChild(sqlMapRoot);
            sqlMapRoot.SetAttribute("namespace", namespac);
            this.SetAliasNode(doc, sqlMapRoot, alias, type);
            this.SetResultMapsNode(doc, sqlMapRoot, resultmapId, alias, allProperties);
            this.SetStatementsNode(doc, sqlMapRoot, resultmapId, selectId);
        }

        /// <summary>
        /// Registers the entity alias plus one alias per callback handler. The callback aliases are
        /// added for every entity, whether or not any property uses them.
        /// </summary>
        private void SetAliasNode(XmlDocument doc, XmlElement sqlMapRoot, string entityShortname, string type)
        {
            XmlElement aliasNode = doc.CreateElement("alias");
            sqlMapRoot.AppendChild(aliasNode);
            XmlElement typeAliasNode = doc.CreateElement("typeAlias");
            aliasNode.AppendChild(typeAliasNode);
            typeAliasNode.SetAttribute("alias", entityShortname);
            typeAliasNode.SetAttribute("type", type);
            XmlElement typeAliasNodeEnum = doc.CreateElement("typeAlias");
            aliasNode.AppendChild(typeAliasNodeEnum);
            typeAliasNodeEnum.SetAttribute("alias", QueryEntityTranslator.GDOEnumCallback);
            typeAliasNodeEnum.SetAttribute("type", QueryEntityTranslator.GDOEnumCallbackTypeName);
            
            XmlElement typeAliasNodeMutilingual = doc.CreateElement("typeAlias");
            aliasNode.AppendChild(typeAliasNodeMutilingual);
            typeAliasNodeMutilingual.SetAttribute("alias", QueryEntityTranslator.MultilingualStringCallback);
            typeAliasNodeMutilingual.SetAttribute("type", QueryEntityTranslator.MultilingualStringCallbackTypeName);

            XmlElement typeAliasNodeDataDict = doc.CreateElement("typeAlias");
            aliasNode.AppendChild(typeAliasNodeDataDict);
            typeAliasNodeDataDict.SetAttribute("alias", QueryEntityTranslator.DataDictCallback);
            typeAliasNodeDataDict.SetAttribute("type", QueryEntityTranslator.DataDictCallbackTypeName);

            XmlElement typeAliasNodeStringList = doc.CreateElement("typeAlias");
            aliasNode.AppendChild(typeAliasNodeStringList);
            typeAliasNodeStringList.SetAttribute("alias", QueryEntityTranslator.StringListCallback);
            typeAliasNodeStringList.SetAttribute("type", QueryEntityTranslator.StringListCallbackTypeName);
        }

        private void cacheModel()
        {
        }

        private void parameterMaps()
        {
        }

        /// <summary>
        /// Properties that are not visible get no result node and are never filled from the query.
        /// The branches are tested in order, so a ClassObject property uses the enum callback even
        /// if it is also multilingual.
        /// </summary>
        private void SetResultMapsNode(XmlDocument doc, XmlElement sqlMapRoot, string resultmapId, string entityShortname, IQueryPropertyInfo[] queryProperties)
        {
            XmlElement resultMapsNode = doc.CreateElement("resultMaps");
            sqlMapRoot.AppendChild(resultMapsNode);
            XmlElement resultMapNode = doc.CreateElement("resultMap");
            resultMapsNode.AppendChild(resultMapNode);
            resultMapNode.SetAttribute("id", resultmapId);
            resultMapNode.SetAttribute("class", entityShortname);
            for (int i = 0; i < queryProperties.Length; i++)
            {
                if (queryProperties[i].IsVisible)
                {
                    XmlElement resultNode = doc.CreateElement("result");
                    resultMapNode.AppendChild(resultNode);
                    resultNode.SetAttribute("property", queryProperties[i].Name);


                    DataType datatype = queryProperties[i].DataType;
                    bool isCollection = CollectionInfo.IsCollectionProperty(queryProperties[i]);
                    if (datatype.BasicType == BasicDataType.ClassObject)
                    {
                        // Packs the full type name after a pipe into the column text, for example
                        // column STATE with type A.B.Kind gives "STATE|A.B.Kind".
                        resultNode.SetAttribute("column", queryProperties[i].ColumnName + "|" + queryProperties[i].DataType.FullTypeName);
                        resultNode.SetAttribute("typeHandler", QueryEntityTranslator.GDOEnumCallback);
                    }
                    else if (queryProperties[i].IsMultilingual)
                    {
                        resultNode.SetAttribute("column", queryProperties[i].ColumnName);
                        resultNode.SetAttribute("typeHandler", QueryEntityTranslator.MultilingualStringCallback);
                    }
                    else if (datatype.BasicType == BasicDataType.Decimal)
                    {
                        resultNode.SetAttribute("column", queryProperties[i].ColumnName);
                        resultNode.SetAttribute("typeHandler", QueryEntityTranslator.DecimalDoubleCallback);
                    }
                    else if (datatype.BasicType == BasicDataType.DataDict)
                    {
                        // The boolean is appended as its default text, so a collection column
                        // CODES becomes "CODES|True" and a single-valued one becomes
                        // "CODES|False".
                        resultNode.SetAttribute("column", queryProperties[i].ColumnName + "|" + isCollection);
                        resultNode.SetAttribute("typeHandler", QueryEntityTranslator.DataDictCallback);
                    }
                    else if (datatype.BasicType == BasicDataType.StringType && isCollection == true)
                    {
                        resultNode.SetAttribute("column", queryProperties[i].ColumnName + "|" + isCollection);
                        resultNode.SetAttribute("typeHandler", QueryEntityTranslator.StringListCallback);
                    }
                    else
                    {
                        resultNode.SetAttribute("column", queryProperties[i].ColumnName);
                        // Default case: the column is mapped directly, with the property's runtime
                        // type name and no handler.
                        resultNode.SetAttribute("type", queryProperties[i].DataType.BasicRuntimeTypeName);
                    }
                }
            }
        }


        /// <summary>
        /// Builds three select statements from one GSqlBuilder that uses '#' parameter markers: the
        /// main select, the count select and the paged select. One SqlSupplement is reused for all
        /// three. Its from prefix, where prefix and order by suffix therefore carry over, and only
        /// the select prefix and the where suffix are reset between statements.
        /// </summary>
        private void SetStatementsNode(XmlDocument doc, XmlElement sqlMapRoot, string resultmapId, string selectId)
        {
            GSqlBuilder query = new GSqlBuilder(_entity, "#", "#");
            XmlElement statements = doc.CreateElement("statements");
            sqlMapRoot.AppendChild(statements);
            XmlElement select = doc.CreateElement("select");
            statements.AppendChild(select);
            select.SetAttribute("id", selectId);
            select.SetAttribute("parameterClass", "System.Collections.IDictionary");
            select.SetAttribute("resultMap", resultmapId);
            
            /* 注意,下列内容和QueryEntityExtendDefinition类紧紧相关*/
            XmlElement extendJoinElement = doc.CreateElement(_isPropertyAvailableElement);
            // This fragment and the join, condition and sort fragments below are built as elements
            // only to take their OuterXml text for splicing into the builder output. The
            // __PMI_QueryJoin__ key matches the one QuerySession adds from a query's join snippet.
            extendJoinElement.SetAttribute("property", "__PMI_QueryJoin__");
            extendJoinElement.InnerText = "$__PMI_QueryJoin__$";
            string extendJoin = extendJoinElement.OuterXml; ;                

            XmlElement joinElem = doc.CreateElement(_isPropertyAvailableElement);
            // $-substitution inserts the caller's join text as is. The where prefix places it
            // before the CDATA-wrapped where clause.
            joinElem.SetAttribute("property", "__DynamicJoin__");
            joinElem.InnerText = "$__DynamicJoin__$";
            string joinStr = joinElem.OuterXml;

            XmlElement extendCondElem = doc.CreateElement(_isPropertyAvailableElement);
            extendCondElem.SetAttribute("property", "__DynamicCondition__");
            // The "and" prepend is written only when the key is present, joining the dynamic
            // condition onto the entity's own where text after the CDATA section closes.
            extendCondElem.SetAttribute("prepend", "and");
            extendCondElem.InnerText = "$__DynamicCondition__$";
            string extendCondStr = extendCondElem.OuterXml;

            // This element is not turned into text. It goes into the dynamic where block appended
            // to the count statement, and the CDATA keeps "<=" from being read as markup. With
            // __TotoalCount__ = 10 the block gives "where row_num-1<=10", which keeps rows
            // numbered 1 to 11.
            XmlElement whereKeyElem = doc.CreateElement(_isPropertyAvailableElement);
            whereKeyElem.SetAttribute("property", "__TotoalCount__");
            whereKeyElem.SetAttribute("prepend", "and");
            XmlCDataSection whereValue = doc.CreateCDataSection("row_num-1<=$__TotoalCount__$");
            whereKeyElem.AppendChild(whereValue);

            XmlElement whereElem = doc.CreateElement("dynamic");
            whereElem.SetAttribute("prepend", "where");
            whereElem.AppendChild(whereKeyElem);            

            XmlElement sortElem = doc.CreateElement(_isPropertyAvailableElement);
            sortElem.SetAttribute("property", "__DynamicSort__");
            sortElem.SetAttribute("prepend", ",");
            sortElem.InnerText = "$__DynamicSort__$";
            string sortStr = sortElem.OuterXml;

            // With no order by in the entity's SQL, the sort is wrapped in a dynamic block whose
            // prepend supplies "order by". Otherwise the "," prepend joins the dynamic sort onto
            // the existing order by: an existing "order by A" with __DynamicSort__ = "B desc"
            // continues as ", B desc".
            if (query.SelectBuilder.LocalSql.OrderBy.Count <= 0)
            {
                XmlElement orderbyElem = doc.CreateElement("dynamic");
                orderbyElem.SetAttribute("prepend", "order by"); //这里对Order by 节点不能用prepend去替换,因为在查询返回 的最底层可能会外套一层判断语句
                orderbyElem.AppendChild(sortElem);
                sortStr = orderbyElem.OuterXml;
            }

            SqlSupplement sql = new SqlSupplement();
            // Main select prefix: a given __DynamicSelect__ replaces the generated column list,
            // and otherwise __TotoalCount__ adds a top clause. The isNotPropertyAvailable tag
            // opened here is closed by the from prefix, so the generated columns sit inside it.
            sql.Select.SelectPrefixCol.Clear().Append("<isPropertyAvailable property=\"__DynamicSelect__\"> ").Append("$__DynamicSelect__$").Append(" </isPropertyAvailable>")
                .Append("<isNotPropertyAvailable property=\"__DynamicSelect__\"> ")
                .Append("<isPropertyAvailable property=\"__TotoalCount__\"> top $__TotoalCount__$</isPropertyAvailable>");
            sql.From.StrPrefix.Append(" </isNotPropertyAvailable>");
            sql.Where.StrPrefix.Append(extendJoin);
            sql.Where.StrPrefix.Append(joinStr);
            // The where prefix opens a CDATA section and the suffix closes it, so comparison
            // operators in the generated where text are not parsed as XML. The join fragments are
            // placed before the section.
            sql.Where.StrPrefix.Append("<![CDATA[ ");
            sql.Where.StrSufix.Append(" ]]>");
            sql.Where.StrSufix.Append(extendCondStr);
            sql.OrderBy.StrSufix.Append(sortStr);

            String statementContent = query.ToGsql(sql);
            // InnerXml parses the generated text, so the tags spliced in above must balance or
            // this assignment throws.
            select.InnerXml = statementContent;
            // The first compiled expression of the first query property orders the ROW_NUMBER used
            // by the count statement, so the entity needs at least one query property.
            string expression = _entity.GetAllQueryProperties()[0].CompileDataFieldExpression()[0];

            // For the count statement the top clause is swapped for a row_num column, which the
            // where block appended at the end filters by __TotoalCount__.
            sql.Select.SelectPrefixCol.Clear().Append("<isPropertyAvailable property=\"__DynamicSelect__\"> ").Append("$__DynamicSelect__$").Append(" </isPropertyAvailable>")
                .Append("<isNotPropertyAvailable property=\"__DynamicSelect__\"> ")
                .Append("<isPropertyAvailable property=\"__TotoalCount__\"> ROW_NUMBER () OVER (ORDER BY " + expression + " ) AS row_num, </isPropertyAvailable>");
            ////增加统计数量
            XmlElement selectList = doc.CreateElement("select");
            statements.AppendChild(selectList);
            selectList.SetAttribute("id", SqlMapNodeName.IbatisSelectCountId(_entity));
            selectList.SetAttribute("parameterClass", "System.Collections.IDictionary");
            selectList.SetAttribute("resultClass", "System.Int32");
            statementContent = query.ToCountGSql(sql);
            selectList.InnerXml = statementContent;
            // Appended after InnerXml is set, so this where block follows all generated content of
            // the count statement.
            selectList.AppendChild(whereElem);

            // Paged select prefix: __Paged__ is substituted first, and QuerySession fills it with
            // a " top N " clause. __TotoalCount__ adds nothing in this statement.
            sql.Select.SelectPrefixCol.Clear().Append("<isPropertyAvailable property=\"__Paged__\"> $__Paged__$ </isPropertyAvailable>")
                .Append("<isPropertyAvailable property=\"__DynamicSelect__\"> ").Append("$__DynamicSelect__$").Append(" </isPropertyAvailable>")
                .Append("<isNotPropertyAvailable property=\"__DynamicSelect__\"> ");
            // Rebuilt to the same close-CDATA and dynamic-condition text as the main select.
            sql.Where.StrSufix.Clear().Append(" ]]>");
            sql.Where.StrSufix.Append(extendCondStr);
            XmlElement selectPagedList = doc.CreateElement("select");
            statements.AppendChild(selectPagedList);
            selectPagedList.SetAttribute("id", SqlMapNodeName.IbatisSelectPagedId(_entity));
            selectPagedList.SetAttribute("parameterClass", "System.Collections.IDictionary");
            // Uses the same result map as the main select, so paged rows are mapped the same way.
            selectPagedList.SetAttribute("resultMap", SqlMapNodeName.IbatisResultmapId(_entity));
            statementContent = query.ToGsql(sql);
            selectPagedList.InnerXml = statementContent;
        }
    }
}
