/*
 * Declares InitTaskDelegate, the hook TaskEngine runs on each new Task before conversion, and the
 * engine's error-code strings.
 */
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.TaskEngines
{
    public delegate void InitTaskDelegate(Task task);

    public static class TaskEngineErrorCode
    {
        public const string ACTION_MUST_NEED_TASK = "000001$ACTION_MUST_NEED_TASK";
    }
}
