/*
 * Sends a task back. Unless the action is internal, the task itself is first passed to Back2. The
 * task to rework is the task when its owner is active and a next item was chosen, or otherwise the
 * owner. It is backed if still active, and new tasks are created after it from the task control's
 * next items.
 */
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.TaskEngines.Actions
{
    public class BackAction : TaskAction
    {
        protected override string DoGetName()
        {
            return "back";
        }

        /// <summary>
        /// Back is only called on an active task, but the next tasks are created regardless.
        /// </summary>
        private void DoBack2(Task task)
        {
            if (task.Active)
                task.Back(Executor, null);
            TaskRunTimeEngine.CreateTaskByPrev(task, TaskControl.Nexts);
        }

        /// <summary>
        /// 处理任务被退回，但是父节点是激活状态的情况
        /// </summary>
        /// <param name="owner"></param>
        private void DoBack(Task owner)
        { 
            if (owner.Active) 
                return;
            Task.CompleteParent(Executor);   
        }

        protected override void DoExecute()
        {
            if (!InternalAction)
                Task.Back2(Executor);

            Task owner = Task.GetOwnerTask();
            if (owner.Active) 
            {
                //如果有后续节点，就把节点的上一个折返点设置为本任务
                if (HaveAdvance)
                    DoBack2(Task);
            }
            else
                DoBack2(owner);
        }
    }
}
