/*
 * Defines the signal query with an empty execute step; as a query name, the shared preparation
 * builds a bare task control when none exists.
 */
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.TaskEngines;

namespace VALRELIO.Workflow.TaskEngines.Actions
{
    public class SignalQueryAction : TaskAction
    {
        protected override string DoGetName()
        {
            return "signalQuery";
        }

        protected override void DoExecute()
        {
        }
    }
}
