/*
 * Base class of the task actions. Most of its state lives in the shared action context under
 * string keys (task, task control, engine, signal), so these properties read and write the
 * context. Before each action the context receives the action name and a querying flag, and the
 * remark and result are synced between context and task. Query actions then get a minimal task
 * control when none exists, while other actions drop unselected entries from theirs. Subclasses
 * supply a name and DoExecute.
 */
using System;
using System.Linq;
using System.Text;

using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Common.Context;
using VALRELIO.Workflow.Common.Actions;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.TaskEngines.Actions
{
    public abstract class TaskAction : ActionImpl
    {
        /// <summary>
        /// Logs under the task name when a task is present, otherwise under the base log name.
        /// </summary>
        protected override string DoGetLogName()
        {
            if (Task == null) return base.DoGetLogName();
            return Task.Name;
        }

        /// <summary>
        /// When set, Advance, AdvanceQuery, Back and BackQuery skip calling Advance2 or Back2 on
        /// the task itself.
        /// </summary>
        private bool _internalAction = false;

        /// <summary>
        /// The base versions require a task and task checks; StartAction declares its own versions
        /// that return false.
        /// </summary>
        protected bool MustNeedTask()
        {
            return true;
        }

        protected bool TaskCheck()
        {
            return true;
        }

        /// <summary>
        /// 是否是询问类型的操作
        /// </summary>
        protected bool Querying
        {
            // The match is case-sensitive, so names such as "backQuery" and "transQuery" count as
            // queries.
            get { return Name.Contains("Query"); }
        }

        //初始化备注和结果
        private void DoInitResult2(bool def = false)
        {
            // Without a task the context is left unchanged.
            if (Task != null)
            {
                // A remark in the context wins over the task's. If the context has none, the task
                // keeps its own remark, and an empty one is filled from DefaultRemark only when
                // def is true. The final value is written back so later steps read the same
                // remark.
                string remark = Context.GetString("remark", null, true);
                if (string.IsNullOrEmpty(remark))
                {
                    if (string.IsNullOrEmpty(Task.Remark) && def) Task.Remark = Task.DefaultRemark;
                }
                else
                    Task.Remark = remark;
                Context.Set("remark", Task.Remark);

                // The result follows the same rule as the remark, with DefaultResult as the
                // fallback.
                string result = Context.GetString("result", null, true);
                if (string.IsNullOrEmpty(result))
                {
                    if (string.IsNullOrEmpty(Task.Result) && def) Task.Result = Task.DefaultResult;
                }
                else
                    Task.Result = result;
                Context.Set("result", Task.Result);
            }
        }

        /// <summary>
        /// Defaults apply only to advance, advanceQuery, back, backQuery and execute, compared
        /// without case; for example, change leaves an empty remark empty.
        /// </summary>
        private void DoInitResult(string action)
        {
            bool def = false;
            if (action.ToLower().Equals("advance"))
                def = true;
            else if (action.ToLower().Equals("advancequery"))
                def = true;
            else if (action.ToLower().Equals("back"))
                def = true;
            else if (action.ToLower().Equals("backquery"))
                def = true;
            else if (action.ToLower().Equals("execute"))
                def = true;

            DoInitResult2(def);
        }

        /// <summary>
        /// 执行Quering操作前的准备，由于是查询操作，会使得taskcontrol为空，我们还原制作个
        /// </summary>
        private void DoQueryingBefore()
        {
            //如果任务控制容器为空，我们做个简易的
            if (TaskControl == null)
            {
                // Copies type, kind, process and unit fields from the task, or stays bare if there
                // is no task.
                TaskControl tc = new TaskControl();
                if (Task != null)
                {
                    tc.Type = Task.Type;
                    tc.Kind = Task.Kind;

                    //业务类型编码
                    tc.ProcessCode = Task.ProcessCode;
                    tc.ProcessName = Task.ProcessName;
                    tc.ProcessVersion = Task.ProcessVersion;

                    //被操作单位编码
                    tc.UnitCode = Task.UnitCode;
                    tc.UnitName = Task.UnitName;
                }

                // Setting through the property also stores the control under the taskControlItem
                // key.
                TaskControl = tc;
            }
        } 
        
        private void DoingBefore()
        {
            if (TaskControl == null) return;

            // For non-query actions, unselected entries are removed before DoExecute runs.
            TaskControl.DeleteUnSelected();
        }
        protected override void DoBeforeExecute()
        {
            // The base DoBeforeExecute runs only after the name, querying flag, remark, result and
            // task control are prepared.
            Context.Set("doing", Name);
            Context.Set("querying", Querying);
            DoInitResult(Name);
            if (Querying)
                DoQueryingBefore();
            else
                DoingBefore();
            base.DoBeforeExecute();
        }
        protected override void DoAfterExecute()
        {
            base.DoAfterExecute();
        }

        /// <summary>
        /// Engine, task, control and signal are kept in the context, so every action working on the
        /// same context sees the same values.
        /// </summary>
        public ITaskRunTimeEngine TaskRunTimeEngine
        {
            get { return Context.TryGetT<ITaskRunTimeEngine>("taskRunTimeEngine"); }
            set { Context.Set("taskRunTimeEngine", value); }
        }

        public Task Task
        {
            get { return Context.TryGetT<Task>("task"); }
            set { Context.Set("task", value); }
        }

        public TaskControl TaskControl
        {
            get { return Context.TryGetT<TaskControl>("taskControl"); }
            set 
            { 
                // One object is stored under two keys, taskControl and taskControlItem.
                Context.Set("taskControl", value);
                Context.Set("taskControlItem", value);
            }
        }

        public string Signal
        {
            get {return Context.TryGetT<string>("signal"); }
            set { Context.Set("signal", value); }
        }

        /// <summary>
        /// Resolved from the context on every read through TaskContextManager.
        /// </summary>
        public TaskExecutor Executor
        {
            get { return TaskContextManager.Executor(Context); }
        }


        public bool HaveAdvance
        {
            get
            {
                // True only when a task control exists and has at least one next item.
                return TaskControl != null && TaskControl.NextItems.Count >= 1;
            }
        }
        public bool InternalAdvance
        {
            get
            {
                if (!HaveAdvance) return false;
                // True when the first next item carries a non-empty TaskID.
                return !String.IsNullOrEmpty(TaskControl.NextItems[0].TaskID);
            }
        }

        public bool InternalAction
        {
            get { return _internalAction; }
            set { _internalAction = value; }
        }
    }
}
