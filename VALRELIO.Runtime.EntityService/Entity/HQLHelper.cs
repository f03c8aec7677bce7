/*
 * Builds HQL update and delete strings for persistent entities and writes values as named
 * parameters into a caller-supplied ArgumentCollection. The update overloads join a set clause
 * from CreateSetHQLString with a where clause built from a primary key or a Condition. The delete
 * builder uses a Condition alone. Parameter names come from the collection's current count, and
 * the set clause's parameters are already in the collection before the where clause is built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Data.Common;

using NHibernate;
using NHibernate.SqlCommand;
using NHibernate.Impl;
using NH = NHibernate;
using NHibernate.Cfg;
using NHibernate.Type;
using NHibernate.Persister.Entity;

using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.Core.Databases;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.EntityService.Query;
using VALRELIO.Runtime.EntityService.NHibernate.Transform;
using VALRELIO.Runtime.EntityService.Conditions;

using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.EntityService.Common;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Common.Logging;
using Spring.Data.NHibernate;
using VALRELIO.Runtime.EntityService.NHibernate.Properties;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.DataObject.Entity.Collections;

namespace VALRELIO.Runtime.EntityService.Entity
{
    internal class HQLHelper
    {
        private static IMetadataHelper helper;

        static HQLHelper()
        {
            helper= DataObject.MetadataHelper.Instance;
        }

        /// <summary>
        /// 更新指定实体类的指定主键的记录
        /// </summary>
        /// <param name="key">主键</param>
        /// <param name="properties">属性值列表</param>
        public static string CreateUpdateHQLString(IEntityKey key, IDictionary<string, object> properties, ArgumentCollection parameters)
        {
            // C# evaluates the format arguments left to right, so the set clause is built and its
            // parameters added before the key condition.
            return string.Format("update {0} set {1} {2}",
                key.EntityName
                , CreateSetHQLString(key.EntityName, properties, parameters)
                , CreateWhereString(key, parameters));
        }

        /// <summary>
        /// 更新指定实体类的符合condition的记录
        /// </summary>
        /// <param name="entityName">实体类名称</param>
        /// <param name="condition">附加条件</param>
        /// <param name="properties">属性值列表</param>
        public static string CreateUpdateHQLString(string entityName, Condition condition, IDictionary<string, object> properties, ArgumentCollection parameters, string dsName)
        {
            // A query created for the entity and data source supplies the alias that is placed
            // after the entity name and passed to the condition.
            IPersistentEntityInfo entityInfo = helper.GetPersistentEntityInfo(entityName);
            IEntityQuery query = (IEntityQuery)QueryFactory.Create(entityInfo, dsName);
            return string.Format("update {0} {1} set {2} {3}",
                entityName,
                query.Alias,
                CreateSetHQLString(entityName, properties, parameters),
                CreateWhereString(query.Entity, query.Alias, condition, parameters));
        }

        /// <summary>
        /// Joins one assignment per property with commas and binds each non-null value as a
        /// parameter named P plus the collection count. Properties with neither persistent nor link
        /// info are skipped. Example: with an empty collection, plain Name = "a" then dictionary
        /// Code (enumerated in that order) gives " Name=:P0 , Code.Key=:P1 , Code.Value=:P2 ".
        /// </summary>
        private static string CreateSetHQLString(string entityName, IDictionary<string, object> properties, ArgumentCollection parameters)
        {
            SystemInfo systemInfo = SystemInfo.Instance;
            StringBuilder setStr = new StringBuilder();
            // Counts the assignments already written; any non-zero value means the next assignment
            // needs a leading comma.
            int count = 0;
            IPersistentEntityInfo entityInfo = helper.GetPersistentEntityInfo(entityName);

            //攒取UpdateHQL
            foreach (string propName in properties.Keys)
            {
                var propertyInfo = entityInfo[propName];
                var value = properties[propName];
                //如果属性支持多语言

                if (propertyInfo is IPersistentPropertyInfo)
                {
                    var propInfo = (IPersistentPropertyInfo)propertyInfo;

                    if (propInfo.IsMultilingual)
                    {
                        // Each supported culture is assigned separately, written as the property
                        // name, a dot and the culture key.
                        string[] cultures = systemInfo.SupportedCultureKeys;

                        // The cast throws if a multilingual property holds anything other than a
                        // MultilingualString or null.
                        var multilingualValue = (MultilingualString)value;

                        foreach (var culture in cultures)
                        {
                            var currentCultureValue = multilingualValue == null ? null : multilingualValue.GetValue(culture);

                            // A value is bound only for string or multilingual types with
                            // non-empty text. The string cast is reached only after those checks
                            // pass.
                            if (currentCultureValue != null && (propInfo.DataType.BasicType == BasicDataType.String || propInfo.DataType.BasicType == BasicDataType.MultilingualString)
                                && ((string)currentCultureValue).Length > 0)
                            {
                                string paraName = "P" + parameters.Count;
                                if (count > 0)
                                {
                                    setStr.Append(",");

                                }
                                setStr.Append(string.Format(" {0}=:{1} ", propName + "." + culture, paraName));
                                parameters.Add(paraName, currentCultureValue);
                                count++;
                            }
                            else if (multilingualValue == null || "".Equals(currentCultureValue))
                            {
                                if (count > 0)
                                {
                                    setStr.Append(",");
                                }
                                setStr.AppendFormat(" {0} = null ", propName + "." + culture);
                                count++;
                            }
                        }
                    }
                    //字典类型
                    else if (propInfo.DataType.BasicType == BasicDataType.Dict)
                    {
                        // A dictionary property always writes two assignments, Key and Value, but
                        // counts as one; the count only affects comma placement.
                        if (count > 0)
                        {
                            setStr.Append(",");
                        }

                        string key = null;
                        string dictValue = null;

                        // A list is wrapped in commas at both ends, so key a,b is stored as ,a,b,.
                        // A value of neither type binds null to both parameters.
                        if (value is DataDictList)
                        {
                            var ddl = value as DataDictList;
                            key = "," + ddl.Key + ",";
                            dictValue = "," + ddl.Value + ",";
                        }
                        else if (value is DataDict)
                        {
                            var dd = value as DataDict;
                            key = dd.Key;
                            dictValue = dd.Value;
                        }


                        // Two names are reserved at once; with three parameters already present
                        // these are P3 and P4. Both are added below, so later names stay unique.
                        string paraName1 = "P" + parameters.Count;
                        string paraName2 = "P" + (parameters.Count + 1);

                        setStr.Append(string.Format(" {0}=:{1} ", propName+ ".Key", paraName1));
                        setStr.Append(",");
                        setStr.Append(string.Format(" {0}=:{1} ", propName+ ".Value", paraName2));
                        //设置参数
                        parameters.Add(paraName1, key);
                        parameters.Add(paraName2, dictValue);
                        count++;
                    }
                    else
                    {
                        string paraName = "P" + parameters.Count;
                        if (count > 0)
                        {
                            setStr.Append(",");
                        }
                        // Null becomes a literal "= null" rather than a parameter. The name
                        // computed above is then never added, and the next property reuses it.
                        if (value == null)
                        {
                            setStr.AppendFormat(" {0} = null ", propName);
                        }
                        else
                        {
                            setStr.Append(string.Format(" {0}=:{1} ", propName, paraName));
                            parameters.Add(paraName, value);
                        }

                        count++;
                    }


                }

                else if (propertyInfo is ILinkPropertyInfo)
                {
                    // Link properties follow the same null-or-parameter rule as plain persistent
                    // values.
                    string paraName = "P" + parameters.Count;
                    if (count > 0)
                    {
                        setStr.Append(",");
                    }
                    if (value == null)
                    {
                        setStr.AppendFormat(" {0} = null ", propName);
                    }
                    else
                    {
                        setStr.Append(string.Format(" {0}=:{1} ", propName, paraName));
                        parameters.Add(paraName, properties[propName]);
                    }
                    count++;
                }
            }
            return setStr.ToString();
        }

        private static string CreateWhereString(IPersistentEntityInfo entityInfo, string alias, Condition condition, ArgumentCollection parameters)
        {
            // With no condition there is no where clause, so the statement covers every row of the
            // entity.
            if (condition == null) return "";
            StringBuilder hql = new StringBuilder();
            hql.Append(" where ");
            hql.Append(condition.ToHQLString(entityInfo, alias, parameters));
            return hql.ToString();
        }

        /// <summary>
        /// 根据Key生成HQL
        /// </summary>
        /// <param name="key">EntityKey</param>
        /// <param name="parameters">参数值</param>
        private static string CreateWhereString(IEntityKey key, ArgumentCollection parameters)
        {
            // The key is turned into an ordinary Condition with no alias, so key-based updates
            // reuse the condition-to-HQL path.
            Condition keyCondition = EntitySession.GetKeyCondition(key, null);

            IPersistentEntityInfo entityInfo = helper.GetPersistentEntityInfo(key.EntityName);

            return CreateWhereString(entityInfo, null, keyCondition, parameters);
        }

        public static string CreateDeleteHQLString(IPersistentEntityInfo entityInfo, Condition condition, ArgumentCollection parameters)
        {
            string where = CreateWhereString(entityInfo, null, condition, parameters);

            StringBuilder sb = new StringBuilder();

            // The entity is aliased root in the statement. The condition text is built with a null
            // alias and appended only when it is not empty.
            sb.Append("delete ").Append(entityInfo.FullName).Append(" ").Append("root");

            if (where.Length > 0)
            {
                sb.Append(where);
            }

            return sb.ToString();
        }
    }
}
