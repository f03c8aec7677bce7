/*
 * Names the XML elements and attributes of generated sqlMap documents and the placeholder node ids
 * that the dynamic join, select, where, sort and paging parts replace. It also builds statement
 * and result map ids from a query entity's namespace and name.
 */
using VALRELIO.Runtime.Metadata.Model.Query;

namespace VALRELIO.Runtime.EntityService.Sql.Meta2IBM.IBM
{
    /// <summary>
    /// Sql映射文件的节点名称定义
    /// </summary>
    public struct SqlMapNodeName
    {
        /// <summary>
        /// 最原始Node Id，用于在某些情况下替换Node的Include
        /// </summary>
        public const string PMIQueryJoin = "__PMI_QueryJoin__";
        /// <summary>
        /// 动态Join的替换节点
        /// </summary>
        public const string DynamicJoin = "__DynamicJoin__";
        /// <summary>
        /// 动态OrderBy的替换节点
        /// </summary>
        public const string DynamicSort = "__DynamicSort__";
        /// <summary>
        /// 动态Select的替换节点
        /// </summary>
        public const string DynamicSelect = "__DynamicSelect__";
        /// <summary>
        /// 动态Where的替换节点
        /// </summary>
        public const string DynamicWhere = "__DynamicCondition__";
        /// <summary>
        /// 分页的替换节点
        /// </summary>
        public const string Page = "__Paged__";

        /// <summary>
        /// As constants, these values are copied into every assembly that uses them, so changing
        /// one requires rebuilding those callers.
        /// </summary>
        public const string TotoalCount = "__TotoalCount__";

        //映射文件根节点
        public const string SQLMAP = "sqlMap";
        //命名空间`
        public const string NAMESPACE = "namespace";
        
        //类型定义
        public const string TYPEALIAS = "typeAlias";
        
        //别名`
        public const string ALIAS = "alias";
        //类型
        public const string TYPE = "type";
        
        //结果映射
        public const string RESULTMAP = "resultMap";
        
        public const string RESULTMAPS = "resultMaps";
        
        //结果类型
        public const string RESULTCLASS = "resultClass";
        
        //ID`
        public const string ID = "id";
        
        //类型名词`
        public const string CLASS = "class";
        
        //结果集`
        public const string RESULT = "result";
        
        //属性名词`
        public const string PROPERTY = "property";
        
        //列名词`
        public const string COLUMN = "column";

        public const string PARAMETERCLASS = "parameterClass";

        public const string STATEMENTS = "statements";

        public const string SELECT = "select";

        public const string TYPEHANDLER = "typeHandler";

        /// <summary>
        /// Joins namespace, prefix, name and suffix. For namespace Sales and name Order, with
        /// prefix select_ and no suffix, this gives Sales.select_Order.
        /// </summary>
        public static string PartId(IQueryEntityInfo entity, string pri, string suf)
        {
            return entity.Namespace + "." + pri + entity.Name + suf;
        }

        public static string IbatisSelectId(IQueryEntityInfo entity)
        {
            return PartId(entity, "select_", "");
        }

        /// <summary>
        /// With namespace Sales and name Order, this yields Sales.Get_Order_Result.
        /// </summary>
        public static string IbatisResultmapId(IQueryEntityInfo entity)
        {
            return PartId(entity, "Get_", "_Result");
        }

        /// <summary>
        /// Returns the same id as IbatisSelectId, since both already include the namespace.
        /// </summary>
        public static string FullIbatisSelectId(IQueryEntityInfo entity)
        {
            return IbatisSelectId(entity); 
        }

        /// <summary>
        /// The count and paged ids append a suffix to the select id, for example
        /// Sales.select_Order_Count and Sales.select_Order_Paged.
        /// </summary>
        public static string IbatisSelectCountId(IQueryEntityInfo entity)
        {
            return IbatisSelectId(entity) + "_Count";
        }

        public static string IbatisSelectPagedId(IQueryEntityInfo entity)
        {
            return IbatisSelectId(entity) + "_Paged";
        }
    }
}
