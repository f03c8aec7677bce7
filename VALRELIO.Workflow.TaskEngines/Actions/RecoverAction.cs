/*
 * Recovers work for the current task's owner. After the owner's Recover call, it takes the first
 * earlier user task, or the owner itself when there is none. It cancels that task's next tasks and
 * adds a waiting clone with a new ID after it, with the acting executor as both creator and
 * executor.
 */
using System;
using System.Collections.Generic;

using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.TaskEngines.Actions
{
    public class RecoverAction : TaskAction
    {
        protected override string DoGetName()
        {
            return "recover";
        }

        protected override void DoExecute()
        {
            Task owner = Task.GetOwnerTask();
            // Only an active task whose OpenTime still equals 0001-01-01, which is
            // DateTime.MinValue, passes; anything else throws.
            if (!Task.Active || Task.OpenTime != Convert.ToDateTime("0001-01-01"))
                throw new VALRELIOTaskException("000006$TASK_IN_ACTIVE", Task.ID);


            owner.Recover(Executor, null);
            List<Task> ps = new List<Task>();
            owner.GetPrevUserTasks(ps, false, false);
            if (ps.Count == 0) ps.Add(owner);

            Task father = ps[0];
            father.CancelNext2(null);

            Task recover = new Task(true);
            father.CloneForNew(recover);
            recover.ClearPrivtateAttributes();

            recover.ID = Task.NewTaskID();

            // The clone follows the predecessor directly if it has no next tasks; otherwise it is
            // added after each of those next tasks.
            if (father.Nexts.Count == 0)
                father.AddNextTask(recover);
            else
            {
                for (int i = 0; i < father.Nexts.Count; i++)
                    father.Nexts[i].AddNextTask(recover);
            }

            recover.Status = TaskStatus.Waiting;
            recover.Parent = father.Parent;
            recover.CreateTime = DateTime.Now;

            recover.SetCreator(Executor);
            recover.SetExecutor(Executor);

            // Parent ends up as the predecessor's parent, or the predecessor itself when it has no
            // parent.
            if (father.Parent == null)
                recover.Parent = father;
            else
                recover.Parent = father.Parent;
        }
    }
}
