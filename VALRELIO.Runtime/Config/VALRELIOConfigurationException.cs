/*
 * Configuration error that carries its code string, which is also the exception message; the
 * second constructor keeps the underlying cause as InnerException.
 */
using System;

namespace VALRELIO.Runtime.Config
{
    /// <summary>
    /// 配置错误，Code 的格式为 "NNNNNN$RESOURCE_KEY"
    /// </summary>
    public class VALRELIOConfigurationException : Exception
    {
        public VALRELIOConfigurationException(string code)
            : base(code)
        {
            Code = code;
        }

        public VALRELIOConfigurationException(Exception inner, string code)
            : base(code, inner)
        {
            Code = code;
        }

        public string Code { get; private set; }
    }
}
