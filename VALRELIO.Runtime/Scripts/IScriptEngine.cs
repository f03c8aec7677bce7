namespace VALRELIO.Runtime.Scripts
{
    /// <summary>
    /// 脚本引擎
    /// </summary>
    public interface IScriptEngine
    {
        /// <summary>
        /// 登记脚本函数：脚本中的 name(...) 调用类型 typeName（"类型, 程序集"）的静态方法 methodName
        /// </summary>
        void SetFunction(string name, string typeName, string methodName, bool isStatic);

        /// <summary>
        /// 运行脚本，返回最后一个表达式的值（.NET 对象）
        /// </summary>
        object Run(IScriptContext context, string script);
    }
}
