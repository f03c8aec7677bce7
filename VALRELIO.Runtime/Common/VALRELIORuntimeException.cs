/*
 * Base for coded runtime errors: each subclass supplies a prefix, and Message combines prefix,
 * code and parameters.
 */
using System;

namespace VALRELIO.Runtime.Common
{
    /// <summary>
    /// 运行时异常基类。错误码的格式为 "NNNNNN$RESOURCE_KEY"，消息为 "[前缀]错误码: 参数..."
    /// </summary>
    [Serializable]
    public abstract class VALRELIORuntimeException : Exception
    {
        private readonly string _errorCode;
        private readonly object[] _parameters;

        protected VALRELIORuntimeException(string errorCode, object[] parameters)
            : this(null, errorCode, parameters)
        {
        }

        protected VALRELIORuntimeException(Exception innerException, string errorCode, object[] parameters)
            : base(errorCode, innerException)
        {
            _errorCode = errorCode;
            // Null parameters become an empty array, so Message and Parameters never see null.
            _parameters = parameters ?? new object[0];
        }

        protected abstract string ErrorCodePrefix { get; }

        public string ErrorCode
        {
            get { return _errorCode; }
        }

        public object[] Parameters
        {
            get { return _parameters; }
        }

        public override string Message
        {
            get
            {
                string message = "[" + ErrorCodePrefix + "]" + _errorCode;
                // Example: prefix GDO, code 000001$X and parameters {a, 2} give "[GDO]000001$X: a,
                // 2"; with no parameters the text stops after the code.
                return _parameters.Length == 0 ? message : message + ": " + string.Join(", ", _parameters);
            }
        }
    }
}
