/*
 * Defines a single read-write string property that holds a join snippet for extending query
 * entities.
 */
namespace VALRELIO.Runtime.EntityService.Query
{
    /// <summary>
    /// 实体对象扩展关联插入属性接口。实现此接口的类可以修改整个Query语句，但一般情况下扩展者
    /// 指需要实现<code>QueryJoinSnippet</code>属性来扩展关联插入属性。<seealso cref="EntityJoinProperty"/>
    /// </summary>
    public interface IQueryEntityExtendInitializer
    {
        string QueryJoinSnippet { get; set; }
    }
}
