/*
 * Runs an action through its internal Run method. Any exception is logged with the action's Name
 * and LogName and then rethrown.
 */
using System;

using VALRELIO.Runtime.Common.Logging;

namespace VALRELIO.Workflow.Common.Actions
{
    /// <summary>
    /// 动作执行器
    /// </summary>
    public class ActionExecutorImpl
    {
        private static readonly IGTPLog _log = VALRELIOLogManager.GetLogger<ActionExecutorImpl>();

        protected void Execute(ActionImpl action)
        {
            try
            {
                action.Run();
            }
            catch (Exception ex)
            {
                _log.WriteExceptionLog(ex, string.Format("{0}: {1}", action.Name, action.LogName));
                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }
        }
    }
}
