/*
 * Prepares the back query. Unless the action is internal, the task is first passed to Back2. For
 * every earlier user task before the return point, it builds a control item that describes a back
 * task and its executors, and links it under the task control. When the owner is active the task's
 * own predecessors are used, falling back to its real task; otherwise the owner's predecessors are
 * used.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.TaskEngines.Actions
{
    public class BackQueryAction : TaskAction
    {
        protected override string DoGetName()
        {
            return "backQuery";
        }

        private Task FromTask()
        {
            if (String.IsNullOrEmpty(Task.BackTo)) return Task.GetOwnerTask();
            return Task.GetPrevTaskByID(Task.BackTo);
        }

        /// <summary>
        /// Clones the predecessor into a temporary task with a fixed prefix on its name, then
        /// records the predecessor as BackTo and the task being sent back as AdvanceTo.
        /// </summary>
        private Task CreateBackTask(Task from, Task task, bool executor = true)
        {
            //创造一个临时任务
            Task back = new Task(false);
            //复制next，但是不复制child
            task.CloneForNew(back);
            back.ClearPrivtateAttributes();

            back.Name = "退回：" + back.Name;
            back.BackTo = task.ID;
            back.AdvanceTo = from.ID;
            return back;
        }

        private void DoBack(Task task, bool inter = false)
        {
            Task advance;
            // Without a BackTo ID the search starts at the task itself; otherwise it starts at the
            // earlier task with that ID.
            if (String.IsNullOrEmpty(task.BackTo))
                advance = task;
            else
                advance = task.GetPrevTaskByID2(task.BackTo);

            //抄送所有节点的所有人
            List<Task> ps = new List<Task>();
            // Each collected user task becomes its own item, so two earlier user tasks give two
            // items under the task control.
            advance.GetPrevUserTasks(ps, true, false);
            for (int i = 0; i < ps.Count; i++)
            {
                Task clone = CreateBackTask(task, ps[i]);
                TaskControlItem item = new TaskControlItem();
                TaskRunTimeEngine.TaskToTaskControlItem(clone, item);
                item.ClearUnknownAttribute();

                item.Type = clone.Type;
                item.Kind = clone.Kind;
                item.MessageKind = clone.MessageKind;

                // The item takes the executors gathered from that predecessor, and
                // SelectedExecutors is then called on it.
                List<TaskExecutor> es = new List<TaskExecutor>();
                ps[i].GetExecutorTasks4(es);
                item.Executors.AddRange(es);
                item.SelectedExecutors();

                item.SetPrevItem(TaskControl);
            }
        }

        /// <summary>
        /// 执行内部退回，即连续的无法出边的特殊节点
        /// </summary>
        /// <param name="task"></param>
        private void DoInternalBack(Task task)
        {
            // A task with no predecessors defers to its real task; if that task also has none, no
            // items are added.
            if (task.Prevs.Count == 0)
            {
                Task real = task.GetRealTask();
                if (real.Prevs.Count == 0) return;
                DoBack(real);
            }
            else
                DoBack(task);
        }

        protected override void DoExecute()
        {
            if (!InternalAction)
                Task.Back2(Executor);

            Task owner = Task.GetOwnerTask();
            if (owner.Active)
                DoInternalBack(Task);
            else
                DoBack(owner);
        }
    }
}
