/*
 * Tries Type.GetType first, which needs an assembly-qualified name unless the type is in the
 * calling or core assembly. It then scans the loaded assemblies in order and takes the first
 * match. A miss returns null, or throws TypeLoadException when throwOnError is set.
 */
using System;
using System.Reflection;

namespace VALRELIO.Runtime.Common
{
    public static class RuntimeResolver
    {
        /// <summary>
        /// 由类型名（可带程序集名）解析运行时类型
        /// </summary>
        public static Type ResolveRuntimeType(string typeName, bool throwOnError)
        {
            Type type = Type.GetType(typeName, false);
            if (type == null)
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = assembly.GetType(typeName, false);
                    if (type != null)
                    {
                        break;
                    }
                }
            }
            if (type == null && throwOnError)
            {
                throw new TypeLoadException("未找到类型: " + typeName);
            }
            return type;
        }
    }
}
