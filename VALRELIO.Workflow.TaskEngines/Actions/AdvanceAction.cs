/*
 * Moves a task forward in the flow. Unless the action is internal, the task itself is first passed
 * to Advance2. If the owner task is still active and no next item was chosen, the task only
 * completes its parent. Otherwise the relevant task is finished if still active, and new tasks are
 * created from the task control's next items. The flow task's prophet list is then reset to the
 * control's predefined items.
 */
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.TaskEngines.Actions
{
    public class AdvanceAction : TaskAction
    {
        protected override string DoGetName()
        {
            return "advance";
        }

        /// <summary>
        /// Builds a temporary child under the advance target from the target's own attributes, with
        /// the owner task as its predecessor, and fills it from the first next item.
        /// </summary>
        private void DoByTaskControl2(Task task, Task to)
        {
            //创造一个临时任务，父节点为to
            Task clone = new Task(false);
            to.CloneForNew(clone);
            clone.ClearPrivtateAttributes();
            clone.Init();
            clone.SetParent(to);
            clone.AddPervTask(task.GetOwnerTask());

            TaskRunTimeEngine.TaskControlItemToTask(TaskControl.Nexts[0], clone, false);
            // Walks backwards over the target's next tasks and skips inactive ones as well as the
            // task, the target and the clone, so only other live successors are re-linked behind
            // the clone and put back into waiting.
            for (int i = to.Nexts.Count - 1; i >= 0; i--)
            {
                Task receiver = to.Nexts[i];
                if (!receiver.Active) continue;
                if (receiver == task) continue;
                if (receiver == to) continue;
                if (receiver == clone) continue;

                receiver.AddPervTask(null);
                receiver.AddPervTask(clone);
                receiver.Wait(null, null);
                receiver.WaitNext(null);
            }
        }

        private void DoByTaskControl(Task task)
        {
            // When the advance target is the task itself, new tasks are created directly after it
            // from the next items; otherwise the clone under the target is used.
            Task to = task.GetAdvanceToTask2();
            if (to == task)
                TaskRunTimeEngine.CreateTaskByPrev(task, TaskControl.Nexts);
            else 
                DoByTaskControl2(task, to);
        }
        /// <summary>
        /// With no predefined items the flow's prophet list is simply left empty; otherwise the
        /// items are added in their original order.
        /// </summary>
        private void DoProphet(Task task, TaskControl control)
        {
            Task flow = task.GetFlowTask2();

            flow.ClearProphet();
            for (int i = 0; i < control.Predefineds.Count; i++ )
                flow.AddProphet(control.Predefineds[i]);
        }

        private void DoAdvance(Task task)
        {
            task.CompleteParent(Executor);
        }
        /// <summary>
        /// Finish is only called on an active task, but next tasks and prophets are updated either
        /// way.
        /// </summary>
        private void DoAdvance2(Task task)
        {
            if (task.Active)
                task.Finish(Executor, null);
            DoByTaskControl(task);
            DoProphet(task, TaskControl);
        }
        private void DoInternalAdvance(Task owner, Task task)
        {
            if (HaveAdvance)
                DoAdvance2(Task);
            else
                DoAdvance(Task);
        }

        protected override void DoExecute() 
        {
            if (!InternalAction)
                Task.Advance2(Executor);

            //任务的父节点
            Task owner = Task.GetOwnerTask();   
            // An active owner means the task is handled on its own; an inactive owner is itself
            // finished and the flow continues from it.
            if (owner.Active)
                DoInternalAdvance(owner, Task);
            else
                DoAdvance2(owner);
        }
    }
}
