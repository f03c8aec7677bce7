/*
 * Records the first opening of an active task: the open time is set to now only if none exists
 * yet, so reopening keeps the earlier time.
 */
using System;

using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.TaskEngines.Actions
{
    public class OpenAction : TaskAction
    {
        protected override string DoGetName()
        {
            return "open";
        }

        protected override void DoExecute()
        {
            Task.CheckActive();

            //如果没有打开时间则设置为当前时间
            if (!Task.HaveOpenTime)
                Task.OpenTime = DateTime.Now;

            // Preempt is called for the executor only when the task runs in preempt mode and that
            // mode is set to act on open.
            if (Task.ExecutionModeInPreempt && Task.PreemptModeInOpen)
                Task.Preempt(Executor);
        }
    }
}
