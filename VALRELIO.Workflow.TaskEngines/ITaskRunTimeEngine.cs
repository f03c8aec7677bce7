/*
 * Declares the contract for a workflow task engine. It covers starting a task from a TaskControl
 * and pairs each query that returns a TaskControl with a commit method that accepts one. It also
 * covers direct state changes on a Task, and converting between TaskControlItem descriptions and
 * Task objects. Executor names the user these operations act for.
 */
using System.Collections.Generic;
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Common.Actions;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.TaskEngines
{
    public interface ITaskRunTimeEngine
    {
        //创建Task,获取Control必须

        TaskExecutor Executor { get; }
        Task Start(TaskControl taskControl);
        TaskControl SignalQuery(Task task, string signal);
        void Signal(Task task, string signal, TaskControl taskControl);
        TaskControl AdvanceQuery(Task task);
        void Advance(Task task, TaskControl taskControl);
        TaskControl BackQuery(Task task);
        void Back(Task task, TaskControl taskControl);
        TaskControl AbortQuery(Task task);
        void Abort(Task task, TaskControl taskControl);
        TaskControl TransQuery(Task task);
        void Trans(Task task, TaskControl taskControl);
        TaskControl ChangeQuery(Task task);
        void Change(Task task, TaskControl taskControl);
        TaskControl HurryQuery(Task task);
        void Hurry(Task task, TaskControl taskControl);
        void Preempt(Task task);
        void Serial(Task task);
        void Parallel(Task task);
        void Cancel(Task task);

        void Open(Task task);
        void Execute(Task task, TaskStatus status = TaskStatus.Finished);
        void Recover(Task task);
        void Finish(Task task, TaskControl taskControl = null);
        void Timeout(Task task);

        //mainly call to task control!
        void TaskToTaskControlItem(Task task, TaskControlItem item, List<TaskExecutor> tes = null);
        /// <summary>
        /// The default for selfOnly here is false, while TaskEngine declares true; C# picks the
        /// default from the static type of the call, so the same call expands children through this
        /// interface but not through a TaskEngine variable.
        /// </summary>
        void TaskControlItemToTask(TaskControlItem item, Task task, bool selfOnly = false);
        void TaskControlItemToTask2(TaskControlItem item, Task task, TaskExecutor te);
        void TaskControlItemToTaskEx(TaskControlItem item, Task task, bool selfOnly = false);
        void TaskControlItemToProphet(TaskControlItem item, Task task);
        /// <summary>
        /// Both creators build tasks for every item and their subtrees, linking them to the given
        /// task as predecessor or parent.
        /// </summary>
        void CreateTaskByPrev(Task prev, List<TaskControlItem> items);
        void CreateTaskByParent(Task parent, List<TaskControlItem> items);

        void Pause(Task task, TaskControl taskControl = null);
        void Play(Task task, TaskControl taskControl = null);


        void Refresh(Task task);
    }
}
