/*
 * Executes the current task with a configurable status, passing the acting executor and Status to
 * Execute2.
 */
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.TaskEngines.Actions
{
    public class ExecuteAction: TaskAction
    {
        /// <summary>
        /// Defaults to Finished, so unless Status is set the task is executed as finished.
        /// </summary>
        private TaskStatus _status = TaskStatus.Finished;

        public TaskStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }

        protected override string DoGetName()
        {
            return "execute";
        }

        protected override void DoExecute()
        {
            Task.Execute2(Executor, _status);
        }

    }
}
