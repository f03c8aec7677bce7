using VALRELIO.Runtime.EntityService.Common;

namespace VALRELIO.Runtime.EntityService.Sql
{
    /// <summary>
    /// Sql查询会话工厂接口
    /// </summary>
    public interface IQuerySessionFactory : IDASSessionFactory
    {
        /// <summary>
        /// 取得Sql查询会话
        /// </summary>
        /// <returns></returns>
        new IQuerySession GetSession();
        
        /// <summary>
        /// 取得Sql查询会话
        /// </summary>
        /// <param name="batchUpdate"></param>
        /// <returns></returns>
        new IQuerySession GetSession(bool batchUpdate);
        
        /// <summary>
        /// 取得内部的基于IbatisNet的Sql数据会话工厂
        /// </summary>
        Ibatis.DataMapper.Session.ISessionFactory SessionFactory { get; }
    }
}
