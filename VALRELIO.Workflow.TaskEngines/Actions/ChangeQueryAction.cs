/*
 * Builds a reassignment query item. It first checks that the task is active, then copies the
 * task's attributes, type and kind into a new control item under the task control. It records the
 * task's ID on the item and lists the task's currently active executors as its executors before
 * calling SelectedExecutors.
 */
using System;
using System.Collections.Generic;

using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Tasks;


namespace VALRELIO.Workflow.TaskEngines.Actions
{
    public class ChangeQueryAction : TaskAction
    {
        protected override string DoGetName()
        {
            return "changeQuery";
        }

        protected override void DoExecute()
        {
            Task.CheckActive();

            //创造一个临时任务
            TaskControlItem item = new TaskControlItem();
            Task.CopyAttributeTo(item, true, false);
            item.ClearUnknownAttribute();

            item.Type = Task.Type;
            item.Kind = Task.Kind;

            item.SetPrevItem(TaskControl);

            item.TaskID = Task.ID;

            List<TaskExecutor> activeExecutors = new List<TaskExecutor>();
            Task.GetActiveExecutors2(activeExecutors);
            for (int i = 0; i < activeExecutors.Count; i++)
                item.AddExecutor(activeExecutors[i]);
            item.SelectedExecutors();


        }
    }
}
