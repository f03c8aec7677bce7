namespace VALRELIO.Runtime.EntityService.Query
{
    /// <summary>
    /// 控制是否禁用或启用Query的排序属性 
    /// </summary>
    public interface ISortDisabled
    {
        /// <summary>
        /// 禁用Query的排序属性，该方法只执行一次，多次执行无意义。
        /// </summary>
        void DisableSorts();

        /// <summary>
        /// 启用Query的排序属性，该方法只执行一次，多次执行无意义。
        /// </summary>
        void EnableSorts();
    }
}
