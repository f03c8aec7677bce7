/*
 * Builds a follow-up message for the current task and addresses it to the task's active executors.
 * It first checks that the task is active. It then copies the task's attributes into a new control
 * item, prefixes the topic, and sets the task's Type and Kind with MessageKind.Message. Finally it
 * links the item after the current control record, adds every active executor and calls
 * SelectedExecutors.
 */
using System;
using System.Timers;
using System.Collections.Generic;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.TaskEngines.Actions
{
    public class HurryQueryAction : TaskAction
    {
        protected override string DoGetName()
        {
            return "hurryQuery";
        }

        protected override void DoExecute()
        {
            Task.CheckActive();
            TaskControlItem itemNew = new TaskControlItem();
            Task.CopyAttributeTo(itemNew, true, false);
            itemNew.ClearUnknownAttribute();
            itemNew.Topics = string.Format("催办: {0}", itemNew.Topics);
            itemNew.Type = Task.Type;
            itemNew.Kind = Task.Kind;
            itemNew.MessageKind = MessageKind.Message;
            itemNew.SetPrevItem(TaskControl);
            List<TaskExecutor> executors = new List<TaskExecutor>();
            Task.GetActiveExecutors2(executors);
            for (int i = 0; i < executors.Count; i++)
                itemNew.AddExecutor(executors[i]);
            itemNew.SelectedExecutors();
        }
    }
}
