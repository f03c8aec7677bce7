using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.EntityService.Conditions;

namespace VALRELIO.Runtime.EntityService.Query
{
	/// <summary>
	/// 实体对象查询统一接口，支持简单查询，过滤，排序，连接查询。可通过连贯接口形式调用来生成复杂的的查询，如<code>
    /// DefaultEntityQuery query = new DefaultEntityQuery(entity);
    /// query.Junction.Add(entity.GetProperty("Code").CreateCondition(Operator.Equal, "abc"));
    /// query.Junction.Add(entity.GetProperty("IntCode").CreateCondition(Operator.Equal, 11));
    /// query.AddSort(entity.GetProperty("ID"), false);
    /// query.AddJoin(entity.GetProperty("Detail"));
    /// </code>
	/// </summary>
	public interface IEntityQuery : IQuery, ISortDisabled
	{
        /// <summary>
        /// the alias of the entity;if null or empty will be set to "thisAlias";
        /// </summary>
        string Alias { get; }
        /// <summary>
        /// the entity the query will be based on,utill now only support persistent class
        /// </summary>
        IPersistentEntityInfo Entity { get; }

        /// <summary>
        /// representation of collection of filter conditions , priority of conditions 
        /// in a Junction object is in the order of precedence: AND &gt; OR .
        /// <para>
        /// 可通过<c>junction.add()</c>,<c>junction.or()</c>,<c>junction.and()</c>来添加查询条件。
        /// </para>
        /// </summary>
        Junction Junction {get;}
        
        //    the containtype value would be AND or OR to combine the conditions .as the shortcut of junction,but only 
        //    AND or OR is useful
        //    <p>
        //    </p>
        //    in the junction, the following operations are allowed. <br> junction.add() <br> 
        //    junction.or() <br> junction.and() 
        void AddCondition(Condition condition);
	    
	    /// <summary>
	    ///  add join condition to persistent query 
	    /// </summary>
	    /// <param name="propertyName"></param>
	    /// <param name="joinType"></param>
		/// <param name="reference"></param>
		/// <param name="alias"></param>
		/// <param name="isFetch"></param>
	    /// <returns></returns>
		string AddJoin(string propertyName, JoinType joinType, string reference, string alias = null, bool isFetch = false);

	    /// <summary>
	    /// 返回hqlString
	    /// </summary>
	    /// <param name="parameters">all parameters in hqlString</param>
	    string ToHQLString(ArgumentCollection parameters);
		
		/// <summary>
		/// 创建原型
		/// </summary>
		/// <returns></returns>
		IEntityQuery Clone();
	}
}
