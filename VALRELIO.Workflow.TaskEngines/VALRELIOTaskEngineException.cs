/*
 * Task-engine exception built on VALRELIOWorkflowException. Each constructor forwards an error
 * code, optional format parameters and an optional inner exception to the base constructors. The
 * overloads without parameters pass null for them. ErrorCodePrefix supplies "TASKENGINE" as the
 * prefix for this exception's error codes.
 */
using System;
using VALRELIO.Workflow.Common;

namespace VALRELIO.Workflow.TaskEngines
{
    public class VALRELIOTaskEngineException : VALRELIOWorkflowException
    {
        const string PREFIX = @"TASKENGINE";

        public VALRELIOTaskEngineException(string errorCode)
            : base(errorCode, null)
        {
        }

        public VALRELIOTaskEngineException(string errorCode, params object[] parameters)
            : base(errorCode, parameters)
        {
        }

        public VALRELIOTaskEngineException(Exception innerException, string errorCode)
            : base(innerException, errorCode, null)
        {
        }

        public VALRELIOTaskEngineException(Exception innerException, string errorCode, params object[] parameters)
            : base(innerException, errorCode, parameters)
        {
        }

        protected override string ErrorCodePrefix
        {
            get
            {
                return PREFIX;
            }
        }
    }
}
