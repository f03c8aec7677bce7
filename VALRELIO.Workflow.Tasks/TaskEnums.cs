/*
 * Declares the delegate shapes and enumerations shared by the task classes: message kinds, node
 * kinds, lifecycle statuses and task types.
 */
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataService;
using VALRELIO.Workflow.Orgs;

namespace VALRELIO.Workflow.Tasks
{
    public delegate void TaskDelegate(Task task);
    public delegate bool MatchTaskDelegate(Task task);

    public enum MessageKind
    {
        /// <summary>任务消息
        /// </summary>
        Task,

        /// <summary>即时消息
        /// </summary>
        Message
    }

    /// <summary>
    /// TaskControlItem.DoSetPrev removes Flow-kind successors from a node before it links a new
    /// one.
    /// </summary>
    public enum TaskKind
    {
        Flow,
        Task,
        Executor
    }

    public enum TaskStatus
    {
        Standby,
        Running,
        Waiting,
        Waited,
        Locked,
        Finished,
        Canceled,
        Backed,
        Aborted,
        Transed,
        Paused,
        Recovered
    }

    public enum TaskType
    {
        Process,
        Task,
        Notification
    }
}
