/*
 * Sends reminders for the current active task. For each executor on the task control's first next
 * item, it finds that executor's active tasks and attaches a temporary task to each one. Person
 * executors get the reminder directly on those tasks; for other executors the search goes one
 * level further through TryGetActiveExecutorTasks2. Nothing happens without a next item.
 */
using System.Collections.Generic;

using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.TaskEngines.Actions
{
    public class HurryAction : TaskAction
    {
        protected override string DoGetName()
        {
            return "hurry";
        }

        /// <summary>
        /// Builds the reminder from the item for one executor, records the hurried task's ID as
        /// RealTask, attaches it with SetParentOnly3 and flags it Temp.
        /// </summary>
        private Task DoCreateTask2(Task task, TaskControlItem item, TaskExecutor te)
        {
            Task hurry = new Task(true);
            TaskRunTimeEngine.TaskControlItemToTask2(item, hurry, te);
            hurry.RealTask = task.ID;
            hurry.SetParentOnly3(task);

            hurry.Temp = true;  //临时任务
            return hurry;
        }
        private void DoCreateTask3(Task task, TaskControlItem item, TaskExecutor te)
        {
            List<Task> hs = task.TryGetActiveExecutorTasks2(te);
            for (int i = 0; i < hs.Count; i++)
            {
                DoCreateTask2(hs[i], item, te);
            }
        }
        private void DoCreateTask(Task task, TaskControlItem item, TaskExecutor te)
        {
            List<Task> hs = task.TryGetActiveExecutorTasks(te);
            for (int i = 0; i < hs.Count; i++)
            {
                // For example, two active tasks, one held by a person and one not, give a reminder
                // on the first directly and one on each task returned for the second.
                if (hs[i].ExecutorIsPerson)
                    DoCreateTask2(hs[i], item, te);
                else
                    DoCreateTask3(hs[i], item, te);
            }
        }


        protected override void DoExecute()
        {
            Task.CheckActive();

            if (TaskControl.NextItems.Count == 0) return;

            TaskControlItem item = TaskControl.NextItems[0];
            for (int i = 0; i < item.Executors.Count; i++)
            {
                DoCreateTask(Task, item, item.Executors[i]);
            }
        }
    }
}
