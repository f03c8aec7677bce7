/*
 * Marks the current task as aborted by passing the acting executor and the Aborted status to the
 * task's Execute2 method.
 */
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.TaskEngines.Actions
{
    public class AbortAction: TaskAction
    {
        protected override string DoGetName()
        {
            return "abort";
        }

        protected override void DoExecute()
        {
            Task.Execute2(Executor, TaskStatus.Aborted);
        }

    }
}
