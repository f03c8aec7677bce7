/*
 * Shared base for query objects. It keeps the projection, the list of sorts, the row limit and a
 * database name that starts as "default". Subclasses supply the entity metadata and create the
 * argument list.
 */
using System.Collections.Generic;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.EntityService.Projections;
using VALRELIO.Runtime.EntityService.Sql.Meta2IBM.IBM;

namespace VALRELIO.Runtime.EntityService.Query
{
    /// <summary>
    /// 基于IEntityInfo定义的元数据创建的查询对象
    /// </summary>
    internal abstract class Query : IQuery
    {
        /// <summary>
        /// 排序的List
        /// </summary>
        protected List<Sort> _sorts;

        private string _databaseName = "default";

        /// <summary>
        /// 构造
        /// </summary>
        protected Query()
        {
            // Sorts start empty, AddSort appends them in call order, and PlainQuery renders them
            // in that order.
            _sorts   = new System.Collections.Generic.List<Sort>();            
        }

        /// <summary>
        /// 取得Entityinfo
        /// </summary>
        protected abstract IEntityInfo GetEntity();
       
        /// <summary>
        /// 创建参数集
        /// </summary>
        public abstract ArgumentCollection CreateArguments();

        #region IQuery 成员

        private Projection _projection;

        /// <summary>
        /// 选择的属性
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
        
        /// <summary>
        /// 描述对象中的实体元数据
        /// </summary>
        public IEntityInfo Entity
        {
            // Evaluated on each access through GetEntity, so the subclass decides which metadata
            // object is returned.
            get { return this.GetEntity(); }
        }

        #endregion
        /// <summary>
        /// 获取或设置数据库名称。缺省取default库
        /// </summary>
        public string DatabaseName
        {
            // Starts as "default", and QueryFactory also maps a null name to "default".
            get { return _databaseName; }
            set { _databaseName = value; }
        }

        /// <summary>
        /// 最大记录
        /// </summary>
        public int MaxResultCount { get; set; }

        /// <summary>
        /// 添加排序
        /// </summary>
        public void AddSort(Sort sort)
        {
            // Sorts are appended as given, including repeats.
            _sorts.Add(sort);
        }
    }
}
