/*
 * Query form of the abort action, with the same body: the current task goes to Execute2 with the
 * Aborted status for the acting executor.
 */
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.TaskEngines.Actions
{
    public class AbortQueryAction : TaskAction
    {
        protected override string DoGetName()
        {
            return "abortQuery";
        }

        protected override void DoExecute()
        {
            Task.Execute2(Executor, TaskStatus.Aborted);
        }
    }
}
