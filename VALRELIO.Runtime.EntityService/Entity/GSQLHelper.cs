/*
 * Builds GSQL select text for an entity from one of several kinds of input: a Condition object, a
 * parameter dictionary, a single property and value, or a map of property paths. Overloads that
 * take a Condition first resolve the entity's persistent metadata through the shared helper,
 * render the condition into a where string, and hand that string to GSqlCreater. The other
 * overloads pass their arguments straight to GSqlCreater and return its GSql() output. The last
 * overload returns an unfinished GSqlBuilder instead of text.
 */
using System;
using System.Collections.Generic;

using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.EntityService.Conditions;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Metadata.Model.Query;

namespace VALRELIO.Runtime.EntityService.Entity
{
    public class GSQLHelper
    {
        /// <summary>
        /// Shared by every overload and assigned once by the static constructor before any member
        /// runs, so all conversions read the same metadata instance.
        /// </summary>
        private static readonly IMetadataHelper helper;
        static GSQLHelper()
        {
            helper = MetadataHelper.Instance;
        }

        /// <summary>
        /// 创建条件查询
        /// </summary>
        /// <param name="entityName"></param>
        /// <param name="condition"></param>
        /// <returns></returns>
        public static string CreatSelectSQL(string entityName, Condition condition)
        {
            // The metadata lookup has to come first because the condition can only be rendered
            // against the resolved entity info. A null condition throws at the next step.
            IPersistentEntityInfo OEntity = helper.GetPersistentEntityInfo(entityName);
            var where = condition.ToGSQLString(OEntity);
            GSqlCreater Oguider = new GSqlCreater(OEntity, where);
            return Oguider.GSQL();
        }

        public static string CreatSelectSQL(string metadataName, IDictionary<string, object> Params)
        {
            GSqlCreater Oguider = new GSqlCreater(metadataName, Params);
            return Oguider.GSQL();
        }

        public static string CreatSelectSQL(string metadataName, string propertyname, object value)
        {
            GSqlCreater Oguider = new GSqlCreater(metadataName, propertyname, value);
            return Oguider.GSQL();
        }

        public static string CreatSelectSQL(string entityName, IDictionary<string, string> PropertiesPath, string propertyname, object value)
        {
            GSqlCreater Oguider = new GSqlCreater(entityName, PropertiesPath, propertyname, value);
            return Oguider.GSQL();
        }

        /// <summary>
        /// Here the entity info is used only to render the where text. The creator itself receives
        /// the entity name and the property paths.
        /// </summary>
        public static string CreatSelectSQL(string entityName, IDictionary<string, string> PropertiesPath, Condition condition)
        {
            IPersistentEntityInfo OEntity = helper.GetPersistentEntityInfo(entityName);
            var where = condition.ToGSQLString(OEntity);
            GSqlCreater Oguider = new GSqlCreater(entityName, PropertiesPath, where);
            return Oguider.GSQL();
        }

        public static string CreatSelectSQL(string entityName, IDictionary<string, string> PropertiesPath, IDictionary<string, object> Params)
        {
            GSqlCreater Oguider = new GSqlCreater(entityName, PropertiesPath, Params);
            return Oguider.GSQL();
        }

        /// <summary>
        /// Returns the builder itself rather than GSQL text, so the caller finishes the statement.
        /// The two string arguments are passed through unchanged.
        /// </summary>
        public static GSqlBuilder CreatSelectSQL(string entityName, IList<String> PropertiesPath)
        {
            GSqlBuilder Oguider = new GSqlBuilder(entityName, PropertiesPath, ":", "");
            return Oguider;
        }
    }
}
