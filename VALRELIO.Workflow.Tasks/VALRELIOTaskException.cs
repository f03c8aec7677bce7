/*
 * Defines the task-level exception. Each constructor passes its error code, optional format
 * parameters and optional inner exception straight to VALRELIOWorkflowException.
 */
using System;

namespace VALRELIO.Workflow.Tasks
{
    using VALRELIO.Workflow.Common;
    public class VALRELIOTaskException : VALRELIOWorkflowException
    {
        //-------------------------------------------
        private const string PREFIX = "TASK";
        //-------------------------------------------
        public VALRELIOTaskException(string errorCode)
            : base(errorCode)
        {
        }

        public VALRELIOTaskException(string errorCode, params object[] parameters)
            : base(errorCode, parameters)
        {
        }

        public VALRELIOTaskException(Exception innerException, string errorCode)
            : base(innerException, errorCode)
        {
        }

        public VALRELIOTaskException(Exception innerException, string errorCode, params object[] parameters)
            : base(innerException, errorCode, parameters)
        {
        }

        /// <summary>
        /// Overrides the base prefix with "TASK", the only behavior this subclass adds beyond its
        /// constructors.
        /// </summary>
        protected override string ErrorCodePrefix
        {
            get { return PREFIX; }
        }
    }
}
