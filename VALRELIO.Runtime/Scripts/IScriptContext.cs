/*
 * Implemented by ScriptContext, which the script engine manager creates on each call.
 */
namespace VALRELIO.Runtime.Scripts
{
    /// <summary>
    /// 脚本的运行参数：在脚本中以参数名为变量
    /// </summary>
    public interface IScriptContext
    {
        void SetParameter(string name, object value);
    }
}
