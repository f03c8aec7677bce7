using System;

namespace VALRELIO.Runtime.EntityService.Common
{
    /// <summary>
    /// DAS访问会话工厂接口，通过其方法<code>GetSession()</code>取得具体的会话接口。分离了DAS接口与具体O/R技术接口。该接口应该实现为
    /// 单一实例
    /// </summary>
    public interface IDASSessionFactory
    {
        /// <summary>
        /// 取得会话
        /// </summary>
        /// <returns></returns>
        IDASSession GetSession();
        
        /// <summary>
        /// 取得会话
        /// </summary>
        /// <param name="batchUpdate"></param>
        /// <returns></returns>
        IDASSession GetSession(bool batchUpdate);
        
        /// <summary>
        /// Name of the data source this factory is bound to.
        /// </summary>
        String DataSourceName { get; }
    }
}
