/*
 * Builds the forward query item for an active task. A new control item under the task control
 * copies the task's attributes, type and message kind, with its kind fixed to Task. It gets a
 * fixed prefix on its topic and points AdvanceTo back at the forwarded task.
 */
using System;

using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.TaskEngines.Actions
{
    public class TransQueryAction : TaskAction
    {
        protected override string DoGetName()
        {
            return "transQuery";
        }

        protected override void DoExecute()
        {
            Task.CheckActive();

            //创造一个临时任务
            TaskControlItem item = new TaskControlItem();
            Task.CopyAttributeTo(item, true, false);
            item.ClearUnknownAttribute();

            item.Type = Task.Type;
            item.Kind = TaskKind.Task;
            item.MessageKind = Task.MessageKind;

            item.SetPrevItem(TaskControl);
            item.Topics = String.Format("转发:{0}", item.Topics);
            item.AdvanceTo = Task.ID;

        }

    }
}
