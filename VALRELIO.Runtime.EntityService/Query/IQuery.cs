using NHibernate.SqlTypes;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.EntityService.Conditions;
using VALRELIO.Runtime.EntityService.Projections;

namespace VALRELIO.Runtime.EntityService.Query
{
	/// <summary>
	///    查询基接口
	/// </summary>
	public interface IQuery
	{
		/// <summary>
		/// get or set the projection of the associated. default
		/// Projection.PROJECTIONMODE_NULL.
		/// 
		/// <para>
		/// Projection.PROJECTIONMODE_NULL means return all the attributes
		/// of the entity .
		/// </para>
		/// <para>
		/// Projection.PROJECTIONMODE_INLCLUDE means only return the
		/// attributes which joined in the projection .
		/// </para>
		/// <para>
		/// Projection.PROJECTIONMODE_EXCLUDE means only exclude the
		/// attributes which joined in the projection and return the rest of
		/// the attributes to consist the new entity .
		/// </para>
		/// </summary>
		Projection Projection { get; set; }
		/// <summary>
		/// get or set the database name in the configuration file
		/// </summary>
		string DatabaseName { get; set; }

		/// <summary>
		/// get or set the result count of query, -1 represent all records
		/// it will be overrided by paging
		/// </summary>
		int MaxResultCount { get; set; }

		/// <summary>
		///     定义排序对象
		/// </summary>
		void AddSort(Sort order);

        /// <summary>
        /// Creates the empty argument set that BuildParameter later fills. Callers should get it
        /// from the query, because each query type chooses its own argument markers.
        /// </summary>
        ArgumentCollection CreateArguments();

        /// <summary>
        /// The metadata the query runs against. PlainQuery hides this with a narrower
        /// IQueryEntityInfo version.
        /// </summary>
        IEntityInfo Entity { get; }
	}
}
