/*
 * Defines the signal action with an empty execute step, so running it only goes through the shared
 * preparation in TaskAction.
 */
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.TaskEngines;

namespace VALRELIO.Workflow.TaskEngines.Actions
{
    public class SignalAction: TaskAction
    {
        protected override string DoGetName()
        {
            return "signal";
        }

        protected override void DoExecute()
        {
        }
    }
}
