/*
 * Runs workflow operations for one acting user and turns TaskControlItem descriptions into linked
 * Task objects. Most operations build a TaskAction, fill in its Task, its TaskControl and a
 * reference to this engine, and hand it to the inherited ActionExecutorImpl.Execute. Query
 * variants return the TaskControl the action leaves behind. A few operations call the Task
 * directly with the stored executor. Conversion recurses: TaskControlItemToTask with selfOnly
 * false calls CreateTaskByParent and CreateTaskByPrev, which convert each Children and Nexts item
 * the same way, building a tree linked by parent and predecessor.
 */
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Common.Actions;
using VALRELIO.Workflow.TaskEngines.Actions;
using VALRELIO.Workflow.Tasks;
using System.Collections.Generic;

namespace VALRELIO.Workflow.TaskEngines
{
    public class TaskEngine : ActionExecutorImpl, ITaskRunTimeEngine
    {
        /// <summary>
        /// One executor object lives for the engine's lifetime; SetExecutor changes it in place, so
        /// the object returned by Executor always shows the latest ID and name.
        /// </summary>
        private TaskExecutor _executor = new TaskExecutor();
     
        public void SetExecutor(string sUserID, string sUserName)
        {
            _executor.ID = sUserID;
            _executor.Name = sUserName;
        }

        #region Get
        public TaskExecutor Executor
        {
            get { return _executor; }
        }

        #endregion

        #region private function
        /// <summary>
        /// Returns action.TaskControl as the action left it after execution, which is how every
        /// query method produces its result.
        /// </summary>
        private TaskControl QueryAction(TaskAction action
            , Task task)
        {
            action.Task = task;
            DoAction(action);
            return action.TaskControl;
        }

        /// <summary>
        /// Every action passes through here, so each one carries a reference to this engine in
        /// TaskRunTimeEngine before the base executor runs it.
        /// </summary>
        private void DoAction(TaskAction action)
        {
            action.TaskRunTimeEngine = this;
            base.Execute(action);
        }

        private void DoAction(TaskAction action, Task task)
        {
            action.Task = task;
            DoAction(action);
        }

        /// <summary>
        /// Commit operations use this overload so the action receives both the task and the
        /// caller's TaskControl.
        /// </summary>
        private void DoAction(TaskAction action, Task task, TaskControl control)
        {
            action.Task = task;
            action.TaskControl = control;
            DoAction(action);
        }
        #endregion

        #region protected function

        #region TaskControl To Task
        /// <summary>
        /// Copies task into item, resets item to Standby and appends executors to item.Executors,
        /// marking each Selected. When tes is null the executors come from task via
        /// GetExecutorTasks5; otherwise the passed objects themselves are marked and added.
        /// Executors already in item are kept.
        /// </summary>
        public void TaskToTaskControlItem(Task task, TaskControlItem item, List<TaskExecutor> tes = null)
        {
            task.CopyAttributeTo(item, true);
            item.Status = TaskStatus.Standby;

            if (tes == null)
            {
                List<TaskExecutor> executors = new List<TaskExecutor>();
                task.GetExecutorTasks5(executors, null);
            
                for (int i = 0; i < executors.Count; i++)
                {
                    executors[i].Selected = true;
                    item.Executors.Add(executors[i]);
                }
            }
            else
            {
                for (int i = 0; i < tes.Count; i++)
                {
                    tes[i].Selected = true;
                    item.Executors.Add(tes[i]);
                }
            }

            // Only the first tip decides TipsMode; with no tips, TipsMode stays as CopyAttributeTo
            // set it.
            if (task.Tips.Count == 0)
            {
                return;
            }
            item.TipsMode = task.Tips[0].Mode;
        }

        /// <summary>
        /// Forces the CC item into an independent notification task and borrows the parent's
        /// TipsMode when its own is empty. The conversion runs with selfOnly true, so the CC item's
        /// Children and Nexts are not expanded.
        /// </summary>
        private void TaskControlItemToCCTask(TaskControlItem item, Task task)
        {
            item.Type = TaskType.Notification;
            item.Kind = TaskKind.Task;
            item.MessageKind = MessageKind.Task;
            item.AllocIndependent = true;

            if (string.IsNullOrEmpty(item.TipsMode) && task.Parent != null)
            {
                item.TipsMode = task.Parent.TipsMode;
            }

            TaskControlItemToTask(item, task, true);
        }

        /// <summary>
        /// Shares one task among all of item's executors. One executor is set on task directly, and
        /// zero leaves it unset. With two or more, task becomes a TaskKind.Task container with one
        /// Executor-kind child per executor. Example: executors A, B, C in serial mode give child A
        /// with task's copied status, B and C Waiting, A as B's predecessor and B as C's.
        /// </summary>
        private void DoTogether(TaskControlItem item, Task task, bool selfOnly = true)
        {
            if (item.Executors.Count == 1)
                task.SetExecutor(item.Executors[0]);
            else if (item.Executors.Count > 1)
            {
                //此时需要产生children. 例外的几个task的值需要关心：其中children的值(Serial)
                task.Kind = TaskKind.Task;

                Task prev = null;
                for (int i = 0; i < item.Executors.Count; i++)
                {

                    Task child = new Task(true);
                    task.CopyAttributeTo(child);

                    child.PrevID = null; //此处必须清空，否则会死循环！

                    child.ParentID = null;
                    child.Parent = task;

                    child.Kind = TaskKind.Executor;
                    child.SetExecutor(item.Executors[i]);
                    child.IsController = item.Executors[i].Controller;
                    child.CreatorIsTemp = true;//可以自动丢弃，孩子的处理与否对父无影响？
                    // The comparison with "serial" is exact; any other mode leaves every child
                    // with task's copied status and no predecessor links, so they run side by
                    // side.
                    if (task.ExecutionMode == "serial")
                    {
                        if (i > 0) child.Status = TaskStatus.Waiting;

                        if (prev != null)
                            child.AddPervTask(prev);
                    }
                    prev = child;
                }

            }

            // Urgers are added whatever the executor count; each new TaskUrger is only assigned to
            // task and not kept here.
            for (int i = 0; i < item.Urgers.Count; i++)
            {
                TaskUrger urger = new TaskUrger(true);
                urger.SetUrger(item.Urgers[i]);
                urger.Task = task;
            }
        }

        /// <summary>
        /// Gives each executor its own task. The first executor goes on task itself, and each
        /// further one gets a copy attached to task through SetParentOnly4. Every predecessor of
        /// task also gets the copy as a next task, so all copies start from the same point.
        /// Example: executors A, B, C with predecessor P leave A on task and give P two more next
        /// tasks, for B and C.
        /// </summary>
        private void DoIndependent(TaskControlItem item, Task task, bool selfOnly = true)
        {
            if (item.Executors.Count == 0) return;

            task.SetExecutor(item.Executors[0]);
            if (item.Executors.Count > 1)
            {
                for (int i = 1; i < item.Executors.Count; i++)
                {
                    Task newTask = new Task(true);
                    task.CopyAttributeTo(newTask);
                    newTask.SetParentOnly4(task);
                    newTask.SetExecutor(item.Executors[i]);
                    newTask.IsController = item.Executors[i].Controller;

                    for (int j = 0; j < task.Prevs.Count; j++)
                        task.Prevs[j].AddNextTask(newTask);
                }
            }
        }

        private void DoProphet(TaskControlItem item, Task task)
        {
            for (int i = 0; i < item.Predefineds.Count; i++)
                task.AddProphet(item.Predefineds[i]);
        }

        /// <summary>
        /// Adds only the predefined prophets, without copying attributes or assigning executors.
        /// </summary>
        public void TaskControlItemToProphet(TaskControlItem item, Task task)
        {
            DoProphet(item, task);
        }
        
        #region CC
        /// <summary>
        /// A CC entry becomes its own task tied to task, converted as a notification by
        /// TaskControlItemToCCTask.
        /// </summary>
        private void DoCC(TaskControlItem item, Task task)
        {
            if (item.CC == null) return;

            Task ccTask = new Task(true);
            ccTask.Parent = task;
            ccTask.Parent = null;
            ccTask.SetParentOnly(task);
            TaskControlItemToCCTask(item.CC, ccTask);
        }
        #endregion
        
        /// <summary>
        /// Attributes are copied before executor distribution because DoTogether reads
        /// ExecutionMode, and both distributors copy task into children, which should carry the
        /// creator set just before. With selfOnly false, Children and Nexts are then converted
        /// recursively.
        /// </summary>
        public void TaskControlItemToTask(TaskControlItem item, Task task, bool selfOnly = true)
        {
            item.CopyAttributeTo(task);

            task.SetCreator(Executor);
            DoProphet(item, task);
            if (item.AllocIndependent) DoIndependent(item, task, true);
            else DoTogether(item, task);
            DoCC(item, task);

            if (selfOnly) return;
            CreateTaskByParent(task, item.Children);
            CreateTaskByPrev(task, item.Nexts);
        }

        /// <summary>
        /// Minimal conversion: attributes, creator and the single given executor, with no prophets,
        /// urgers, CC or children.
        /// </summary>
        public void TaskControlItemToTask2(TaskControlItem item, Task task, TaskExecutor te)
        {
            item.CopyAttributeTo(task);
            task.SetCreator(Executor);
            task.SetExecutor(te);
        }
         
        /// <summary>
        /// Like DoIndependent, but the copies share task's parent rather than hanging under task,
        /// and with selfOnly false each copy gets its own Children and Nexts expanded. Prophets,
        /// urgers and CC are not handled here.
        /// </summary>
        public void TaskControlItemToTaskEx(TaskControlItem item, Task task, bool selfOnly = true)
        {
            item.CopyAttributeTo(task);
            task.SetCreator(Executor);

            if (item.Executors.Count > 0) task.SetExecutor(item.Executors[0]);

            //Prev第一个可以为自己
            for (int i = 1; i < item.ExecutorCount; i++)
            {
                //不处理Prev和parent，在morning中提前得到entire
                Task newTask = new Task(true);
                task.CopyAttributeTo(newTask, true);

                newTask.Parent = task.Parent;
                newTask.ParentID = task.ParentID;
                newTask.SetExecutor(item.Executors[i]);

                newTask.IsController = item.Executors[i].Controller;

                if (selfOnly) continue;
                CreateTaskByParent(newTask, item.Children);
                CreateTaskByPrev(newTask, item.Nexts);
            }
            
            if (selfOnly) return;
            CreateTaskByParent(task, item.Children);
            CreateTaskByPrev(task, item.Nexts);
        }

        /// <summary>
        /// initTask runs before conversion so parent and predecessor links already exist when
        /// attributes are copied and child tasks are created. Conversion always uses selfOnly
        /// false, so item's whole subtree is built before the task is appended to tasks.
        /// </summary>
        private void DoCreateTask(TaskControlItem item, List<Task> tasks, InitTaskDelegate initTask = null)
        {
            Task task = new Task(true);
            if (initTask == null)
                TaskControlItemToTask(item, task, false);
            else
            {
                initTask(task);
                TaskControlItemToTask(item, task, false);
            }

            tasks.Add(task);
        }

        private void DoCreateTask(List<TaskControlItem> items, List<Task> tasks, InitTaskDelegate initTask = null)
        {
            for (int i = 0; i < items.Count; i++)
            {
                DoCreateTask(items[i], tasks, initTask);
            }
        }

        /// <summary>
        /// prevs must hold at least one task, since the initializer reads prevs[0] for parent,
        /// type, kind and activity.
        /// </summary>
        private void CreateTaskByPrevs(List<Task> prevs
            , List<TaskControlItem> items, List<Task> tasks)
        {
            InitTaskDelegate initTask = delegate(Task task)
            {
                // A task without a parent takes the first predecessor's parent, or that
                // predecessor itself when it has none. Example: P under R gives the new task
                // parent R, while a root P becomes the parent. The task starts Waiting while P is
                // Active.
                if (task.Parent == null)
                {
                    task.Parent = (prevs[0].Parent == null) ? prevs[0] : prevs[0].Parent;
                    task.Type = prevs[0].Type;
                    task.Kind = prevs[0].Kind;

                    if (prevs[0].Active) task.Status = TaskStatus.Waiting;
                }

                // One predecessor is linked from the new task's side; several are linked from each
                // predecessor's side.
                if (prevs.Count == 1) 
                    task.AddPervTask(prevs[0]);
                else
                {
                    for (int i = 0; i < prevs.Count; i++)
                        prevs[i].AddNextTask(task);
                }
            };

            DoCreateTask(items, tasks, initTask);
        }

        /// <summary>
        /// Wraps the single predecessor in a one-element list for CreateTaskByPrevs.
        /// </summary>
        public void CreateTaskByPrev(Task prev, List<TaskControlItem> items)
        {
            List<Task> prevs = new List<Task>();
            prevs.Add(prev);
            List<Task> tasks = new List<Task>();
            CreateTaskByPrevs(prevs, items, tasks);

        }

        /// <summary>
        /// Parent is set before conversion, so each new task and its subtree are built with that
        /// parent already in place.
        /// </summary>
        public void CreateTaskByParent(Task parent, List<TaskControlItem> items)
        {
            InitTaskDelegate initTask = delegate(Task task)
            {
                task.Parent = parent;
            };
            List<Task> tasks = new List<Task>();
            DoCreateTask(items, tasks, initTask);
        }
        #endregion

        #region Logic
        public void Preempt(Task task)
        {
            task.Preempt(Executor);
        }

        public void Serial(Task task)
        {
            // Serial and Parallel both pass Finished as the status handed to the task.
            task.Serial(Executor, TaskStatus.Finished);
        }

        public void Parallel(Task task)
        {
            task.Parallel(Executor, TaskStatus.Finished);
        }

        public void Open(Task task)
        {
            OpenAction action = new OpenAction();
            DoAction(action, task);
        }

        public void Cancel(Task task)
        {
            // Cancel proceeds only after CheckActive has run on the task.
            task.CheckActive();
            task.Cancel(_executor, null);
        }

        public void Execute(Task task, TaskStatus status = TaskStatus.Finished)
        {
            ExecuteAction action = new ExecuteAction();
            action.Status = status;
            DoAction(action, task);
        }

        /// <summary>
        /// Skips the action pipeline and completes the task directly for the current executor.
        /// </summary>
        public void Complete(Task task, TaskStatus status = TaskStatus.Finished)
        {
            task.Complete(Executor, status);
        }

        public virtual void Timeout(Task task)
        {
            TimeoutAction action = new TimeoutAction();
            DoAction(action, task);
        }

        public virtual TaskControl SignalQuery(Task task, string signal)
        {
            SignalQueryAction queryAction = new SignalQueryAction();
            queryAction.Signal = signal;
            return QueryAction(queryAction, task);
        }

        public virtual void Signal(Task task, string signal, TaskControl taskControl)
        {
            SignalAction action = new SignalAction();
            action.Signal = signal;

            DoAction(action, task, taskControl);
        }

        /// <summary>
        /// The task starts empty, and StartAction fills it from the control before it is returned
        /// to the caller.
        /// </summary>
        public virtual Task Start(TaskControl taskControl)
        {
            Task task = new Task(true);
            StartAction action = new StartAction();
            DoAction(action, task, taskControl);
            return task;
        }

        /// <summary>
        /// The protected Do variants let subclasses run an advance or back as internal; the public
        /// methods always pass false.
        /// </summary>
        protected TaskControl DoAdvanceQuery(Task task, bool inter = false)
        {
            AdvanceQueryAction action = new AdvanceQueryAction();
            action.InternalAction = inter;
            return QueryAction(action, task);
        }

        public virtual TaskControl AdvanceQuery(Task task)
        {
            return DoAdvanceQuery(task);
        }

        protected void DoAdvance(Task task, TaskControl taskControl, bool inter = false)
        {
            AdvanceAction action = new AdvanceAction();
            action.InternalAction = inter;
            DoAction(action, task, taskControl);
        }

        public virtual void Advance(Task task, TaskControl taskControl)
        {
            DoAdvance(task, taskControl);
        }

        protected TaskControl DoBackQuery(Task task, bool inter = false)
        {
            BackQueryAction action = new BackQueryAction();
            action.InternalAction = inter;
            return QueryAction(action, task);
        }

        public virtual TaskControl BackQuery(Task task)
        {
            return DoBackQuery(task);
        }

        protected void DoBack(Task task, TaskControl taskControl, bool inter = false)
        {
            BackAction action = new BackAction();
            action.InternalAction = inter;
            DoAction(action, task, taskControl);
        }

        public virtual void Back(Task task, TaskControl taskControl)
        {
            DoBack(task, taskControl);
        }

        public virtual TaskControl TransQuery(Task task)
        {
            TransQueryAction action = new TransQueryAction();
            return QueryAction(action, task);
        }

        public virtual void Trans(Task task, TaskControl taskControl)
        {
            TransAction action = new TransAction();
            DoAction(action, task, taskControl);
        }

        public virtual TaskControl ChangeQuery(Task task)
        {
            ChangeQueryAction action = new ChangeQueryAction();
            return QueryAction(action, task);
        }

        public virtual void Change(Task task, TaskControl taskControl)
        {
            ChangeAction action = new ChangeAction();
            DoAction(action, task, taskControl);
        }

        public virtual TaskControl HurryQuery(Task task)
        {
            HurryQueryAction action = new HurryQueryAction();
            return QueryAction(action, task);
        }

        public virtual void Hurry(Task task, TaskControl taskControl = null)
        {
            HurryAction action = new HurryAction();
            DoAction(action, task, taskControl);
        }

        //此完成非彼complete,如果是complete(child),则真正完成task
        //this function will complete the task which have no child!
        public void Finish(Task task, TaskControl taskControl=null)
        {
            // No Status is set, so ExecuteAction runs with its own default status, unlike Execute,
            // which passes one in.
            ExecuteAction action = new ExecuteAction();
            DoAction(action, task);
        }

        public virtual TaskControl AbortQuery(Task task)
        {
            AbortQueryAction action = new AbortQueryAction();
            return QueryAction(action, task);
        }
        /// <summary>
        /// Overload without a control, outside the interface; the action receives only the task.
        /// </summary>
        public void Abort(Task task)
        {
            AbortAction action = new AbortAction();
            DoAction(action, task);
        }

        public virtual void Abort(Task task, TaskControl taskControl)
        {
            AbortAction action = new AbortAction();
            DoAction(action, task, taskControl);
        }

        public void Recover(Task task)
        {
            RecoverAction action = new RecoverAction();
            DoAction(action, task);
        }

        public void Echo(Task task)
        {
        }

        public virtual void Pause(Task task, TaskControl taskControl = null)
        {
            task.Pause(Executor);
        }

        /// <summary>
        /// Only Paused, Running or Locked tasks are resumed; a task in any other status is left as
        /// it is without error.
        /// </summary>
        public virtual void Play(Task task, TaskControl taskControl = null)
        {
            if (task.Status == TaskStatus.Paused
                || task.Status == TaskStatus.Running
                || task.Status == TaskStatus.Locked)
                task.Play();
        }

        public virtual void Refresh(Task task)
        {

        }
        #endregion

        #endregion
    }
}
