/*
 * A workflow error built from a raw code and optional parameters. ErrorCode puts a prefix in front
 * of the raw code, and subclasses can change that prefix. Message is rebuilt from ErrorCode and
 * the parameters, replacing the text passed to the base constructor.
 */
using System;

namespace VALRELIO.Workflow.Common
{
    /// <summary>
    /// 工作流错误，错误码的格式为 "NNNNNN$RESOURCE_KEY"，消息带上前缀和参数
    /// </summary>
    [Serializable]
    public class VALRELIOWorkflowException : Exception
    {
        //-------------------------------------------
        private const string PREFIX = "WORKFLOW";
        //-------------------------------------------
        private string _errorCode;
        private object[] _parameters;

        /// <summary>
        /// Passing null sets _parameters to null, so Message is just ErrorCode.
        /// </summary>
        public VALRELIOWorkflowException(string errorCode)
            : this(errorCode, null)
        {
        }

        public VALRELIOWorkflowException(string errorCode, params object[] parameters)
            : base(errorCode)
        {
            _errorCode = errorCode;
            _parameters = parameters;
        }

        public VALRELIOWorkflowException(Exception innerException, string errorCode)
            : this(innerException, errorCode, null)
        {
        }

        public VALRELIOWorkflowException(Exception innerException, string errorCode, params object[] parameters)
            : base(errorCode, innerException)
        {
            _errorCode = errorCode;
            _parameters = parameters;
        }

        /// <summary>
        /// A subclass overrides this to change the prefix, which changes both ErrorCode and
        /// Message.
        /// </summary>
        protected virtual string ErrorCodePrefix
        {
            get { return PREFIX; }
        }

        /// <summary>
        /// 带前缀的错误码，如 TASK000006$TASK_IN_ACTIVE
        /// </summary>
        public string ErrorCode
        {
            // "WORKFLOW" + "000001$CONTEXT_VALUE_NOT_FOUND" gives
            // "WORKFLOW000001$CONTEXT_VALUE_NOT_FOUND".
            get { return ErrorCodePrefix + _errorCode; }
        }

        public object[] Parameters
        {
            get { return _parameters; }
        }

        public override string Message
        {
            get
            {
                if (_parameters == null || _parameters.Length == 0) return ErrorCode;
                // GetT on the key "x" produces "WORKFLOW000001$CONTEXT_VALUE_NOT_FOUND: x".
                // Parameters are joined with ", ", and null entries become empty text.
                return ErrorCode + ": " + string.Join(", ", _parameters);
            }
        }
    }
}
