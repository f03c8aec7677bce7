using System;
using System.Collections.Generic;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.Metadata.Model.Query;
using VALRELIO.Runtime.EntityService.Conditions;

namespace VALRELIO.Runtime.EntityService.Query
{
	/// <summary>
	/// PlainQuery接口，表示是纯SQL的查询
	/// </summary>
	public interface IPlainQuery : IQuery
	{
        /// <summary>
        /// 返回IQueryEntityInfo，表述数据库表视图的结构
        /// </summary>
        IQueryEntityInfo Entity { get; }
        /// <summary>
        /// 动态SELECT语句，即在SELECT 后添加的SQL语句
        /// </summary>
        string DynamicSelect { set; }
        /// <summary>
        /// 添加动态JOIN SQL语句
        /// </summary>
        string DynamicJoin { set; }
        /// <summary>
        /// 添加动态WHERE SQL语句
        /// </summary>
        string DynamicWhere { set; }
        
        /// <summary>
        /// 单查询，查询实现类将自动将ICondition实现类转换为相应的SQL语句
        /// </summary>
        Condition Condition { get; set; }

        /// <summary>
        /// 参数集合
        /// </summary>
        Dictionary<String, Object> ParamCollection { get; set; }

        String NamedGSqlId { get; }

        /// <summary>
        /// Sort clause text supplied at run time, like the Dynamic properties above.
        /// </summary>
        String DynamicSort { get; set; }

        /// <summary>
        /// Adds this query's parameters to paramList for execution.
        /// </summary>
        void BuildParameter(ArgumentCollection paramList);
    }
}
