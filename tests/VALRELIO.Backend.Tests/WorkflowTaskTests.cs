/*
 * Drives the workflow task engine the way a caller does and asserts on task status, tree shape,
 * ids and the list of changed tasks. Every test builds its own tasks through Start or Flow, which
 * share one engine whose executor is set in the constructor, so each creator and terminator
 * recorded by an engine call is Dept + "100.S". Query calls run on a CloneFlow copy or on the task
 * itself and return a TaskControl that the test edits and then passes, with the real task, to the
 * acting call. Tests check that the query left the real task Running and that the act changed
 * statuses, Nexts, Children and the changed-task list as expected.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.TaskEngines;
using VALRELIO.Workflow.Tasks;
using Xunit;
using TaskStatus = VALRELIO.Workflow.Tasks.TaskStatus;

namespace VALRELIO.Backend.Tests
{
    /// <summary>
    /// The task engine as a caller drives it: every query runs on a copy of the flow (CloneFlow), the caller
    /// edits the returned TaskControl and hands it with the real task to the matching call.
    /// </summary>
    public class WorkflowTaskTests
    {
        /// <summary>
        /// Prefix of every executor id; Person appends the id and ".S", so "101" becomes
        /// "/1.O/10.D/101.S".
        /// </summary>
        const string Dept = "/1.O/10.D/";
        /// <summary>
        /// xUnit constructs the class once per test, so the constructor's SetExecutor runs before
        /// each test.
        /// </summary>
        readonly ITaskRunTimeEngine _engine = TaskRunTimeEngineFactory.CreateInstance();

        /// <summary>
        /// The acting user that the engine records; tests expect this id as CreatorFullID,
        /// TerminatorFullID and the executor of back and recover tasks.
        /// </summary>
        public WorkflowTaskTests()
        {
            ((TaskEngine)_engine).SetExecutor(Dept + "100.S", "/总部/财务部/经理");
        }

        static TaskExecutor Person(string id)
        {
            return new TaskExecutor { ID = Dept + id + ".S", Name = "/总部/财务部/" + id };
        }

        /// <summary>
        /// The result is compared as an ordered sequence in several tests (for example {task,
        /// back}), so the order GetAllChangedTasks fills the list in matters.
        /// </summary>
        static List<Task> ChangedTasks(Task task)
        {
            List<Task> tasks = new List<Task>();
            task.GetAllChangedTasks(tasks);
            return tasks;
        }

        Task Start(string mode, params string[] executors)
        {
            TaskControl tc = new TaskControl();
            tc.Name = "报销";
            tc.ProcessCode = "P1";
            tc.UnitCode = "U1";
            // Null keeps the TaskControl's default ExecutionMode.
            if (mode != null) tc.ExecutionMode = mode;
            foreach (string id in executors) tc.AddExecutor(Person(id));
            return _engine.Start(tc);
        }

        /// <summary>
        /// The flow "报销" (101) advanced to "审核" with the given executors; all saved (Reset2).
        /// </summary>
        Task Flow(params string[] executors)
        {
            Task root = Start(null, "101");
            // The query works on a copy, so root is still Running until Advance is called with the
            // real task.
            TaskControl tc = _engine.AdvanceQuery(root.CloneFlow(root.ID));
            tc.NextItems[0].Name = "审核";
            tc.NextItems[0].UnitCode = "U2";
            foreach (string id in executors) tc.NextItems[0].AddExecutor(Person(id));
            _engine.Advance(root, tc);
            // Clears the setup changes so ChangedTasks in the calling test reports only what the
            // test's own call touched.
            root.Reset2();
            // Flow("102", "103") yields a step with one executor child per id, which the Change,
            // Hurry, Abort and Open tests rely on.
            return root.Nexts[0];
        }

        [Fact]
        public void StartMakesTheTaskTreeWithIdsFromTheSequence()
        {
            // Single executor: the task is the executor task, with no children.
            Task one = Start(null, "101");
            Assert.Equal(Dept + "101.S", one.ExecutorFullID);
            Assert.Equal("101", one.ExecutorName);
            Assert.Equal(Dept + "100.S", one.CreatorFullID);
            Assert.Equal(TaskStatus.Running, one.Status);
            Assert.Empty(one.Children);
            Assert.Equal(new[] { one }, ChangedTasks(one));

            // Serial: the parent has no executor of its own; only the first child runs and the
            // second waits on it through Prevs.
            Task serial = Start("serial", "101", "102");
            Assert.Null(serial.ExecutorFullID);
            Assert.Equal(2, serial.Children.Count);
            Task first = serial.Children[0], second = serial.Children[1];
            Assert.Equal(TaskKind.Executor, first.Kind);
            Assert.Equal(TaskStatus.Running, first.Status);
            Assert.Equal(TaskStatus.Waiting, second.Status);
            Assert.Equal(new[] { first }, second.Prevs);
            // Ids are numeric strings drawn in increasing order: parent first, then children in
            // executor order.
            Assert.True(long.Parse(first.ID) > long.Parse(serial.ID) && long.Parse(second.ID) > long.Parse(first.ID));
            Assert.Equal(serial, first.GetOwnerTask());
            // Three changed tasks: the parent plus its two children.
            Assert.Equal(3, ChangedTasks(serial).Count);

            Task parallel = Start("parallel", "101", "102");
            Assert.All(parallel.Children, c => Assert.Equal(TaskStatus.Running, c.Status));
            // Parallel children run at once, so none has a predecessor.
            Assert.Empty(parallel.Children[1].Prevs);
        }

        [Fact]
        public void AdvanceMakesTheNextTasksAndKeepsPredefinedsAsProphets()
        {
            Task root = Start(null, "101");
            root.Reset2();
            TaskControl tc = _engine.AdvanceQuery(root.CloneFlow(root.ID));
            Assert.Equal(TaskStatus.Running, root.Status);
            TaskControlItem item = Assert.Single(tc.NextItems);
            Assert.Equal("报销", item.Name);
            // A null ID marks the proposed item as a step that does not exist yet.
            Assert.Null(item.ID);

            item.Name = "审核";
            item.AddExecutor(Person("102"));
            item.AddExecutor(Person("103"));
            TaskControlItem archive = new TaskControlItem { Name = "归档", ProcessCode = "P1", UnitCode = "U3" };
            archive.AddExecutor(Person("104"));
            tc.Predefineds.Add(archive);
            _engine.Advance(root, tc);

            Assert.Equal(TaskStatus.Finished, root.Status);
            Assert.Equal(Dept + "100.S", root.TerminatorFullID);
            Task next = Assert.Single(root.Nexts);
            Assert.Equal(new[] { root }, next.Prevs);
            Assert.Equal(root, next.Parent);
            Assert.Equal("审核", next.Name);
            Assert.Equal(TaskStatus.Running, next.Status);
            Assert.Equal(new[] { Dept + "102.S", Dept + "103.S" }, next.Children.ConvertAll(c => c.ExecutorFullID));
            // Four changed tasks: root, next and next's two executor children; the predefined step
            // adds no separate changed task.
            Assert.Equal(4, ChangedTasks(root).Count);
        }

        [Fact]
        public void AdvanceQueryOnTheCloneProposesThePredefinedStep()
        {
            Task root = Start(null, "101");
            TaskControl tc = _engine.AdvanceQuery(root.CloneFlow(root.ID));
            tc.NextItems[0].Name = "审核";
            tc.NextItems[0].AddExecutor(Person("102"));
            TaskControlItem archive = new TaskControlItem { Name = "归档", ProcessCode = "P1", UnitCode = "U3" };
            archive.AddExecutor(Person("104"));
            tc.Predefineds.Add(archive);
            _engine.Advance(root, tc);
            root.Reset2();

            Task next = root.Nexts[0];
            // Because of the stored predefined, the query proposes "归档" instead of repeating the
            // current name.
            TaskControl tc2 = _engine.AdvanceQuery(next.CloneFlow(next.ID));
            TaskControlItem predefined = Assert.Single(tc2.NextItems);
            Assert.Equal("归档", predefined.Name);
            // UnitFCode joins ProcessCode and UnitCode with a dot: "P1" and "U3" give "P1.U3".
            Assert.Equal("P1.U3", predefined.UnitFCode);
            Assert.Equal(Dept + "104.S", Assert.Single(predefined.Executors).ID);
            Assert.Equal(TaskStatus.Running, next.Status);

            // tc2 is passed unedited, so the predefined step is created as proposed.
            _engine.Advance(next, tc2);
            Assert.Equal("归档", Assert.Single(next.Nexts).Name);
        }

        [Fact]
        public void BackReturnsTheTaskToThePreviousUserTask()
        {
            Task task = Flow("102");
            TaskControl tc = _engine.BackQuery(task.CloneFlow(task.ID));
            TaskControlItem item = Assert.Single(tc.NextItems);
            // The back item is named with the full-width prefix "退回：" plus the previous step's
            // name.
            Assert.Equal("退回：报销", item.Name);
            Assert.Equal(Dept + "100.S", Assert.Single(item.Executors).ID);

            _engine.Back(task, tc);

            Assert.Equal(TaskStatus.Backed, task.Status);
            Task back = Assert.Single(task.Nexts);
            Assert.Equal("退回：报销", back.Name);
            Assert.Equal(TaskStatus.Running, back.Status);
            Assert.Equal(Dept + "100.S", back.ExecutorFullID);
            // Only the backed task and the new back task are reported as changed.
            Assert.Equal(new[] { task, back }, ChangedTasks(task));
        }

        [Fact]
        public void TransHandsTheTaskToAnotherExecutor()
        {
            Task task = Flow("102");
            // TransQuery takes the real task, yet leaves it Running.
            TaskControl tc = _engine.TransQuery(task);
            Assert.Equal(TaskStatus.Running, task.Status);
            TaskControlItem item = Assert.Single(tc.NextItems);
            // The prefix here is "转发:" with an ASCII colon, unlike Back's full-width colon and
            // Hurry's "催办: " with a space; assertions must match each form exactly.
            Assert.Equal("转发:审核", item.Name);
            // AdvanceTo carries the original task's id, so the forwarded task points back to the
            // step it stands in for.
            Assert.Equal(task.ID, item.AdvanceTo);

            item.AddExecutor(Person("105"));
            _engine.Trans(task, tc);

            Assert.Equal(TaskStatus.Transed, task.Status);
            Task trans = Assert.Single(task.Nexts);
            Assert.Equal(Dept + "105.S", trans.ExecutorFullID);
            Assert.Equal(TaskStatus.Running, trans.Status);
            Assert.Equal(task.ID, trans.AdvanceTo);
            Assert.Equal(new[] { task, trans }, ChangedTasks(task));
        }

        [Fact]
        public void ChangeReplacesTheExecutors()
        {
            Task task = Flow("102", "103");
            TaskControl tc = _engine.ChangeQuery(task);
            TaskControlItem item = Assert.Single(tc.NextItems);
            // The change item refers to the existing task and lists its current executors in child
            // order.
            Assert.Equal(task.ID, item.TaskID);
            Assert.Equal(new[] { Dept + "102.S", Dept + "103.S" }, item.Executors.ConvertAll(e => e.ID));

            item.Executors.RemoveAt(1);
            item.AddExecutor(Person("106"));
            _engine.Change(task, tc);

            Assert.Equal(3, task.Children.Count);
            Assert.Equal(TaskStatus.Running, task.Children[0].Status);
            Assert.Equal(TaskStatus.Canceled, task.Children[1].Status);
            Task added = task.Children[2];
            Assert.Equal(Dept + "106.S", added.ExecutorFullID);
            Assert.Equal(TaskStatus.Running, added.Status);
            Assert.True(added.IsNew);
            // The untouched child 102 is not reported as changed.
            Assert.DoesNotContain(task.Children[0], ChangedTasks(task));
        }

        [Fact]
        public void HurryMakesAnUrgeTaskForEachActiveExecutor()
        {
            Task task = Flow("102", "103");
            // The urge item lists one executor per active child, here two.
            TaskControl tc = _engine.HurryQuery(task);
            TaskControlItem item = Assert.Single(tc.NextItems);
            Assert.Equal("催办: 审核", item.Name);
            Assert.Equal(2, item.Executors.Count);

            _engine.Hurry(task, tc);

            // Urge tasks are added as children marked Temp; each RealTask holds the id of the
            // executor child being urged.
            List<Task> hurries = task.Children.FindAll(c => c.Temp);
            Assert.Equal(new[] { Dept + "102.S", Dept + "103.S" }, hurries.ConvertAll(h => h.ExecutorFullID));
            Assert.Equal(new[] { task.Children[0].ID, task.Children[1].ID }, hurries.ConvertAll(h => h.RealTask));
            // Only the urge tasks are reported as changed, not the step or its executors.
            Assert.Equal(hurries, ChangedTasks(task));
        }

        [Fact]
        public void AbortEndsTheTaskAndItsExecutors()
        {
            Task task = Flow("102", "103");
            Task copy = task.CloneFlow(task.ID);
            // The abort query proposes no next items and leaves the real task Running.
            Assert.Empty(_engine.AbortQuery(copy).NextItems);
            Assert.Equal(TaskStatus.Running, task.Status);

            // Abort needs no items, so an empty TaskControl is enough.
            _engine.Abort(task, new TaskControl());

            Assert.Equal(TaskStatus.Aborted, task.Status);
            Assert.All(task.Children, c => Assert.Equal(TaskStatus.Canceled, c.Status));
            // Three changed tasks: the aborted step and its two canceled children.
            Assert.Equal(3, ChangedTasks(task).Count);
        }

        [Fact]
        public void OpenPreemptsAndExecuteFinishesTheOwner()
        {
            Task task = Flow("102", "103");
            Task mine = task.Children[0];
            // Opening one executor child records an open time and cancels its sibling, so only the
            // opener can finish.
            _engine.Open(mine);
            Assert.True(mine.HaveOpenTime);
            Assert.Equal(TaskStatus.Running, mine.Status);
            Assert.Equal(TaskStatus.Canceled, task.Children[1].Status);

            // With the sibling canceled, finishing the opener also finishes the owning step.
            _engine.Execute(mine);
            Assert.Equal(TaskStatus.Finished, mine.Status);
            Assert.Equal(TaskStatus.Finished, task.Status);
        }

        [Fact]
        public void FinishCompleteAndCancel()
        {
            Task finished = Flow("102");
            // Finish records the engine's executor as terminator.
            _engine.Finish(finished);
            Assert.Equal(TaskStatus.Finished, finished.Status);
            Assert.Equal(Dept + "100.S", finished.TerminatorFullID);

            Task completed = Flow("102");
            ((TaskEngine)_engine).Complete(completed, TaskStatus.Backed);
            Assert.Equal(TaskStatus.Backed, completed.Status);

            Task canceled = Flow("102", "103");
            // Cancel cascades to every executor child.
            _engine.Cancel(canceled);
            Assert.Equal(TaskStatus.Canceled, canceled.Status);
            Assert.All(canceled.Children, c => Assert.Equal(TaskStatus.Canceled, c.Status));
        }

        [Fact]
        public void CompletionWithNoStatusEndsTheTask()
        {
            Task completed = Flow("102");
            ((TaskEngine)_engine).Complete(completed);
            Assert.Equal(TaskStatus.Finished, completed.Status);
            Assert.False(completed.Active);

            Task serial = Start("serial", "101", "102");
            // Serial finishes the given child and starts the next one in order.
            _engine.Serial(serial.Children[0]);
            Assert.Equal(TaskStatus.Finished, serial.Children[0].Status);
            Assert.Equal(TaskStatus.Running, serial.Children[1].Status);

            Task parallel = Start("parallel", "101", "102");
            _engine.Parallel(parallel.Children[0]);
            Assert.Equal(TaskStatus.Finished, parallel.Children[0].Status);
        }

        [Fact]
        public void RecoverTakesBackAnUnopenedTask()
        {
            // The task was never opened, so it can be taken back.
            Task task = Flow("102");
            Task root = task.Parent;
            _engine.Recover(task);

            Assert.Equal(TaskStatus.Recovered, task.Status);
            // Recovery adds a new "报销" task, Waiting, for root's terminator under the same parent,
            // with an id different from root's.
            Task recover = Assert.Single(task.Nexts);
            Assert.Equal("报销", recover.Name);
            Assert.Equal(TaskStatus.Waiting, recover.Status);
            Assert.Equal(Dept + "100.S", recover.ExecutorFullID);
            Assert.Equal(root, recover.Parent);
            Assert.NotEqual(root.ID, recover.ID);
        }

        [Fact]
        public void PauseAndPlayTheTaskAndItsExecutors()
        {
            Task task = Flow("102", "103");
            // Pause and Play cascade to every executor child.
            _engine.Pause(task);
            Assert.Equal(TaskStatus.Paused, task.Status);
            Assert.All(task.Children, c => Assert.Equal(TaskStatus.Paused, c.Status));

            _engine.Play(task);
            Assert.Equal(TaskStatus.Running, task.Status);
            Assert.All(task.Children, c => Assert.Equal(TaskStatus.Running, c.Status));
        }

        [Fact]
        public void ConsensusModes()
        {
            Task preempt = Flow("102", "103");
            // Preempting by the second child cancels the first, in either child order.
            _engine.Preempt(preempt.Children[1]);
            Assert.Equal(TaskStatus.Canceled, preempt.Children[0].Status);
            Assert.Equal(TaskStatus.Running, preempt.Children[1].Status);

            Task serial = Start("serial", "101", "102");
            // After the first serial child finishes, the second runs and the parent stays active
            // until it too is executed.
            _engine.Execute(serial.Children[0]);
            Assert.Equal(TaskStatus.Finished, serial.Children[0].Status);
            Assert.Equal(TaskStatus.Running, serial.Children[1].Status);
            Assert.True(serial.Active);
            _engine.Execute(serial.Children[1]);
            Assert.Equal(TaskStatus.Finished, serial.Status);

            // FinishRage 50 with two executors: one finished out of two is 50 percent, which is
            // enough to cancel the other and finish the parent.
            TaskControl tc = new TaskControl { ExecutionMode = "parallel", FinishRage = 50 };
            tc.AddExecutor(Person("101"));
            tc.AddExecutor(Person("102"));
            Task parallel = _engine.Start(tc);
            _engine.Execute(parallel.Children[0]);
            Assert.Equal(TaskStatus.Finished, parallel.Children[0].Status);
            Assert.Equal(TaskStatus.Canceled, parallel.Children[1].Status);
            Assert.Equal(TaskStatus.Finished, parallel.Status);
        }

        [Fact]
        public void ExtendedConversionAndMustSelectCount()
        {
            TaskControlItem item = new TaskControlItem { Name = "会签", ExecutorCount = 2 };
            item.AddExecutor(Person("101"));
            item.AddExecutor(Person("102"));
            Task task = new Task(true);
            ((TaskEngine)_engine).TaskControlItemToTaskEx(item, task);
            Assert.Equal(Dept + "101.S", task.ExecutorFullID);

            TaskControlItem next = new TaskControlItem();
            // A MustSelectCount of 2 on the previous item makes the next item MustSelect even
            // though the previous item's MustSelect is false.
            next.SetPrevItem(new TaskControlItem { MustSelect = false, MustSelectCount = 2 });
            Assert.True(next.MustSelect);
        }

        [Fact]
        public void ClonesCopyVariablesAndLeaveTheSourceTokens()
        {
            Task serial = Start("serial", "101", "102");
            // Setting Task on the variable attaches it to the serial task; CloneListeners then
            // copies it to the target.
            new TaskVariable { Name = "金额", Value = "100", Type = "int" }.Task = serial;
            Task listeners = new Task(false);
            serial.CloneListeners(listeners);
            Assert.Equal("金额", Assert.Single(listeners.Variables).Name);

            TaskToken token = new TaskToken { FromTask = serial.Children[0], ToTask = serial.Children[1] };
            token.Task = serial;
            // Clone(true) copies tokens and rewires them to the copy's children, while the source
            // token still points at the original children.
            Task copy = serial.Clone(true);
            Assert.Same(serial.Children[1], token.ToTask);
            Assert.Same(copy.Children[1], Assert.Single(copy.Tokens).ToTask);
        }

        [Fact]
        public void PrevTerminatorsAndNamelessCancelAndCompletion()
        {
            Task task = Flow("102");
            // "prev" returns the terminator of the step before, here 100.S from root.
            Assert.Equal(Dept + "100.S", Assert.Single(task.GetPrevTaskTerminators("prev")).ID);

            Task top = Start(null, "101");
            // Cancel2 ends a top-level task that has no owner above it.
            top.Cancel2(Person("100"));
            Assert.Equal(TaskStatus.Canceled, top.Status);

            // CExecutorName is a semicolon list; when child finishes as 101, that name moves to
            // the parent's TerminatorName and only 102 remains.
            Task parent = new Task(true) { CExecutorName = "101;102" };
            Task child = new Task(true) { Parent = parent };
            child.Finish(Person("101"));
            Assert.Equal("101", parent.TerminatorName);
            Assert.Equal("102", parent.CExecutorName);
        }

        [Fact]
        public void TriggersAndVariablesLoadBackWhatTheySave()
        {
            TaskControlItem holder = new TaskControlItem();
            holder.SetTrigger(new[]
            {
                new TriggerJsonObject { id = "t1", text = "提交", rk = "k", hk = true, dlg = true, url = "http://host/a" },
                new TriggerJsonObject { id = "t2", rt = "r2" }
            });
            // The triggers read back in order with text, keys, flags and the url intact.
            TriggerJsonObject[] back = holder.GetTrigger();
            Assert.Equal(new[] { "t1", "t2" }, Array.ConvertAll(back, t => t.id));
            Assert.Equal(new[] { "提交", "k", "http://host/a", "r2" }, new[] { back[0].text, back[0].rk, back[0].url, back[1].rt });
            Assert.True(back[0].hk && back[0].dlg);

            // VariableString written by one variable is read by another; a value holding "=" and
            // "," comes back whole.
            TaskVariable variable = new TaskVariable(false) { VariableString = new TaskVariable(false) { Name = "v", Value = "a=1,b", Type = "string" }.VariableString };
            Assert.Equal(new[] { "v", "a=1,b", "string" }, new[] { variable.Name, variable.Value, variable.Type });
        }

        [Fact]
        public void ActingOnAnInactiveTaskFails()
        {
            Task task = Flow("102");
            // The finished task is no longer active, so both Advance and HurryQuery reject it.
            _engine.Finish(task);
            VALRELIOTaskException e = Assert.Throws<VALRELIOTaskException>(() => _engine.Advance(task, new TaskControl()));
            // Error codes combine a number and a symbolic name separated by "$".
            Assert.Equal("TASK000006$TASK_IN_ACTIVE", e.ErrorCode);
            Assert.Throws<VALRELIOTaskException>(() => _engine.HurryQuery(task));
        }

        [Fact]
        public void RecoveringAnOpenedTaskFails()
        {
            Task task = Flow("102");
            // Once opened, the task can no longer be recovered; the failed call leaves it Running.
            _engine.Open(task);
            VALRELIOTaskException e = Assert.Throws<VALRELIOTaskException>(() => _engine.Recover(task));
            Assert.Equal("TASK000006$TASK_IN_ACTIVE", e.ErrorCode);
            Assert.Equal(TaskStatus.Running, task.Status);
        }
    }
}
