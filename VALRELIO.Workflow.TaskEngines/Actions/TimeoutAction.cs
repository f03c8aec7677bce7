/*
 * Defines the timeout action with an empty execute step, so only the shared TaskAction preparation
 * runs.
 */
using VALRELIO.Workflow.Common;

namespace VALRELIO.Workflow.TaskEngines.Actions
{
    public class TimeoutAction: TaskAction
    {
        protected override string DoGetName()
        {
            return "timeout";
        }

        protected override void DoExecute()
        {
        }
    }
}
