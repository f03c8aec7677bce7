/*
 * Defines a database access session that can be disposed, initialized, closed, flushed and
 * cleared, and that hands out single values or blocks from a named sequence.
 */
using System;

namespace VALRELIO.Runtime.EntityService.Common
{
    /// <summary>
    /// DAS访问会话接口，代表了一个数据库访问会话，应通过DAS访问会话工厂<cref>IDASSessionFactory</cref>取得
    /// </summary>
    /// <remarks>
    /// DAS访问会话为分离数据访问服务对象，可以隔离具体的数据访问层技术 
    /// </remarks>
    public interface IDASSession : IDisposable
    {
        void Initialize();
        long GetNextSequence(string sequenceName);
        long GetNextSequence(string sequenceName, int count);
        void Close();
        void Flush();
        void Clear();
    }
}
