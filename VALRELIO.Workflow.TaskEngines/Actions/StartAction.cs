/*
 * Starts work by having the run-time engine, cast to the concrete TaskEngine, fill the current
 * task from the whole task control. The cast requires the engine stored in the context to be a
 * TaskEngine. Its MustNeedTask and TaskCheck return false.
 */
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.TaskEngines.Actions
{
    public class StartAction : TaskAction
    {
        protected new bool MustNeedTask()
        {
            return false;
        }

        protected new bool TaskCheck()
        {
            return false;
        }

        protected override string DoGetName()
        {
            return "start";
        }

        protected override void DoExecute()
        {
            ((TaskEngine)TaskRunTimeEngine).TaskControlItemToTask(TaskControl, Task, false);
        }
    }
}
