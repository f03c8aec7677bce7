/*
 * Reads and writes context values by key; WorkflowContext is the implementation.
 */
namespace VALRELIO.Workflow.Common.Context
{
    /// <summary>
    /// 工作流上下文：按名称保存值，inherit 为 true 时本上下文没有的值从上级上下文中取
    /// </summary>
    public interface IContext
    {
        string GetString(string key, string def, bool inherit);

        bool GetBool(string key, bool def, bool inherit);

        /// <summary>
        /// On a missing value, TryGetT gives default(T), whereas GetT throws.
        /// </summary>
        T TryGetT<T>(string key);

        T TryGetT<T>(string key, bool inherit);

        T GetT<T>(string key, bool inherit);

        void Set(string key, object value);
    }
}
