/*
 * Builds the candidate next items for an advance query. Unless the action is internal, the task is
 * first passed to Advance2. Then one of two things happens: the advance target is described as a
 * control item under the task control, or stored prophet items are reused. In the second case the
 * first prophet item takes the default slot and the rest are kept as predefined items.
 */
using System;

using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.TaskEngines.Actions
{
    public class AdvanceQueryAction : TaskAction
    {
        protected override string DoGetName()
        {
            return "advanceQuery";
        }

        /// <summary>
        /// Looks for prophets on the task first and then on its flow task, using only the first
        /// prophet in each case; returns null when neither has any.
        /// </summary>
        private TaskControlItem[] DoGetProphet(Task task)
        {
            if (task.Prophets.Count > 0)
                return task.Prophets[0].Items;
            Task flow = task.GetFlowTask2();
            if (flow.Prophets.Count > 0)
                return flow.Prophets[0].Items;
            return null;
        }

        /// <summary>
        /// Describes the target as an item: the task's own attributes when it advances to itself,
        /// otherwise the target converted by the run-time engine; type, kind and message kind
        /// always come from the target.
        /// </summary>
        private void DoAdvance2(Task task)
        {
            TaskControlItem item = new TaskControlItem();
            Task to = task.GetAdvanceToTask2();
            if (to == task)
                task.CopyAttributeTo(item, true, false);
            else
                TaskRunTimeEngine.TaskToTaskControlItem(to, item);
            item.ClearUnknownAttribute();

            item.Type = to.Type;
            item.Kind = to.Kind;
            item.MessageKind = to.MessageKind;
            item.SetPrevItem(TaskControl);
        }

        private void DoAdvance(Task task)
        {
            TaskControlItem[] items = DoGetProphet(task);
            if (items == null || items.Length == 0)
                DoAdvance2(task);
            else
            {
                //预置为默认后续节点
                if (String.IsNullOrEmpty(task.AdvanceTo))
                {
                    // With no explicit advance target, the first prophet item becomes the next
                    // item and the rest, from index 1 on, become predefined; for example, three
                    // prophet items give one next item and two predefined ones.
                    items[0].SetPrevItem(TaskControl);
                    for (int i = 1; i < items.Length; i++)
                        TaskControl.Predefineds.Add(items[i]);
                }
                else
                {
                    //先正常向前
                    DoAdvance2(task);
                    //再将任务判断条件预置回预置域
                    for (int i = 0; i < items.Length; i++)
                        TaskControl.Predefineds.Add(items[i]);
                }
            }

        }
        /// <summary>
        /// For an active owner, nothing is added unless the task names an advance target and the
        /// task that GetParentByAdvanceTo finds for it is already inactive.
        /// </summary>
        private void DoInternalAdvance(Task owner, Task task)
        {
            if (String.IsNullOrEmpty(task.AdvanceTo)) return;

            Task actived = task.GetParentByAdvanceTo(task.AdvanceTo);

            //这里的意思是
            //整个任务之间还有一个任务没有完成，
            //这时不管中间的的流程如果，我们都认为，个人任务先执行到设定的任务位置
            if (actived.Active) 
                return;
            DoAdvance2(task);
        }

        protected override void DoExecute()
        {
            if (!InternalAction)
                Task.Advance2(Executor);

            Task owner = Task.GetOwnerTask();
            // An inactive owner is advanced as a whole, using its prophets when it has any.
            if (owner.Active)
                DoInternalAdvance(owner, Task);
            else
                DoAdvance(owner);
        }
    }
}
