/*
 * Factory whose CreateInstance returns a new TaskEngine on each call, typed as ITaskRunTimeEngine.
 */
namespace VALRELIO.Workflow.TaskEngines
{
    public class TaskRunTimeEngineFactory
    {
        public static ITaskRunTimeEngine CreateInstance()
        {
            return new TaskEngine();
        }
    }
}
