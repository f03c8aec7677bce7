/*
 * Forwards a task when a next item was chosen. The task is first passed to Trans2. Then a
 * temporary clone, placed under the task and after it, is filled from the first next item by the
 * run-time engine. Without a next item nothing happens.
 */
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.TaskEngines.Actions
{
    public class TransAction: TaskAction
    {
        protected override string DoGetName()
        {
            return "trans";
        }

        private void DoTrans(Task task)
        {
            //创造一个临时任务，父节点为task
            Task clone = new Task(false); 
            task.CloneForNew(clone);
            clone.ClearPrivtateAttributes();
            clone.Init();
            clone.SetParent(task);
            clone.AddPervTask(task);

            TaskRunTimeEngine.TaskControlItemToTask(TaskControl.Nexts[0], clone, false);

        }

        protected override void DoExecute()
        {
            if (HaveAdvance) 
            {
                Task.Trans2(Executor);
                DoTrans(Task);
            }
        }

    }
}
