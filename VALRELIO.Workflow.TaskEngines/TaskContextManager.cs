/*
 * Static accessors that read the current workflow context
 * (WorkflowContextManager.ManagedContext.CurrentContext) under fixed keys such as "doing", "task",
 * "nodeTask", "taskControl" and "userFID". Every optional IContext parameter is ignored, so all
 * reads go to the current context. TryGet* methods read through TryGetT and the plain getters
 * through GetT. The executor-list shortcuts at the end all resolve through NodeTask(), which falls
 * back to the flow-level task. The flow-level lists except GetFlowCreator are deduplicated by
 * executor ID.
 */
using System;
using System.Collections.Generic;
using System.Text;
using VALRELIO.Workflow.Common.Context;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Common;

namespace VALRELIO.Workflow.TaskEngines
{
    /// <summary>
    /// 任务上下文管理器，主要用来获得当前流程或者当前节点信息
    /// </summary>
    public class TaskContextManager
    {
        /// <summary>
        /// 是否在查办
        /// </summary>
        /// <returns></returns>
        public static bool Querying()
        {
            // Returns false when the "querying" key is absent.
            return WorkflowContextManager.ManagedContext.CurrentContext.GetBool("querying", false, true);
        }

        /// <summary>
        /// 是否在执行指定的操作
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public static bool DoingAction(string action)
        {
            string doingActionName = WorkflowContextManager.ManagedContext.CurrentContext.GetString("doing", "", true);
            // Equals is called on the supplied action, so a null action throws
            // NullReferenceException here; a missing "doing" key compares against the empty-string
            // default.
            return action.Equals(doingActionName);
        }

        public static string Lang()
        {
            // Falls back to "zh-CN"; this is the only lookup in the class that passes false as the
            // third argument.
            return WorkflowContextManager.ManagedContext.CurrentContext.GetString("lang", "zh-CN", false);
        }

        /// <summary>
        /// 指定的操作是否和当前操作一致
        /// </summary>
        /// <param name="action"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool Doing(string action, IContext context = null)
        {
            // Same test as DoingAction, but Equals is called on the stored name, so a null action
            // gives false instead of throwing when the stored name is non-null.
            string doingActionName = WorkflowContextManager.ManagedContext.CurrentContext.GetString("doing", "", true);
            return doingActionName.Equals(action);
        }

        /// <summary>
        /// Exact match first, then two one-way aliases. Example: SmartDoing("advance") is true
        /// while "doing" holds "startProcess", and SmartDoing("advanceQuery") is true for
        /// "startProcessQuery". SmartDoing("startProcess") while "doing" holds "advance" is false.
        /// </summary>
        public static bool SmartDoing(string action, IContext context = null)
        {
            string doingActionName = WorkflowContextManager.ManagedContext.CurrentContext.GetString("doing", "", true);
            if (doingActionName.Equals(action))
                return true;
            if (action.Equals("advanceQuery"))
                return doingActionName.Equals("startProcessQuery");
            if (action.Equals("advance"))
                return doingActionName.Equals("startProcess");
            return false;
        }

        /// <summary>
        /// 尝试获得当前的任务
        /// </summary>
        /// <returns></returns>
        public static Task TryGetTask()
        {
            // Reads the "task" key with TryGetT; Task() below reads the same key with GetT.
            return WorkflowContextManager.ManagedContext.CurrentContext.TryGetT<Task>("task", true);
        }

        /// <summary>
        /// 获得当前的任务
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static Task Task(IContext context = null)
        {
            return WorkflowContextManager.ManagedContext.CurrentContext.GetT<Task>("task", true);
        }

        /// <summary>
        /// 尝试获得当前的节点任务
        /// </summary>
        /// <returns></returns>
        public static Task TryGetNodeTask()
        {
            return WorkflowContextManager.ManagedContext.CurrentContext.TryGetT<Task>("nodeTask", true);
        }

        public static Task NodeTask(IContext context = null)
        {
            // When no "nodeTask" entry exists, the flow-level "task" is used instead. This lets
            // the executor shortcuts below work outside a node.
            Task nodeTask = TryGetNodeTask();
            if (nodeTask == null)
                return Task();
            // A node task was found, so the key is read again through GetT.
            return WorkflowContextManager.ManagedContext.CurrentContext.GetT<Task>("nodeTask", true);
        }

        /// <summary>
        /// 尝试获得当前的任务执行记录
        /// </summary>
        /// <returns></returns>
        public static TaskControl TryGetTaskControl()
        {
            return WorkflowContextManager.ManagedContext.CurrentContext.TryGetT<TaskControl>("taskControl", true);
        }

        public static TaskControl TaskControl()
        {
            return WorkflowContextManager.ManagedContext.CurrentContext.GetT<TaskControl>("taskControl", true);
        }

        /// <summary>
        /// 尝试获得当前的任务执行记录
        /// </summary>
        /// <returns></returns>
        public static TaskControlItem TryGetTaskControlItem()
        {
            return WorkflowContextManager.ManagedContext.CurrentContext.TryGetT<TaskControlItem>("taskControlItem", true);
        }

        public static TaskControlItem TaskControlItem()
        {
            return WorkflowContextManager.ManagedContext.CurrentContext.GetT<TaskControlItem>("taskControlItem", true);
        }

        public static ITaskRunTimeEngine TaskRunTimeEngine()
        {
            return WorkflowContextManager.ManagedContext.CurrentContext.GetT<ITaskRunTimeEngine>("taskRunTimeEngine", true);
        }

        /// <summary>
        /// 获得当前操作人的信息
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static TaskExecutor Executor(IContext context = null)
        {
            ITaskRunTimeEngine engine = TaskRunTimeEngine();
            // Returns null when the context yields no engine, rather than dereferencing it.
            if (engine == null)
                return null;
            return engine.Executor;
        }

        /// <summary>
        /// Wraps the current user in a one-element list. ID comes from "userFID" and Name from
        /// "userFName", each defaulting to an empty string; GetCurrentUser2 builds the same
        /// executor without the list.
        /// </summary>
        public static List<TaskExecutor> GetCurrentUser()
        {
            TaskExecutor user = new TaskExecutor();
            user.ID = WorkflowContextManager.ManagedContext.CurrentContext.GetString("userFID", "", true);
            user.Name = WorkflowContextManager.ManagedContext.CurrentContext.GetString("userFName", "", true);
            return new List<TaskExecutor>() { user }; 
        }

        public static TaskExecutor GetCurrentUser2()
        {
            return new TaskExecutor()
            {
                ID = WorkflowContextManager.ManagedContext.CurrentContext.GetString("userFID", "", true),
                Name = WorkflowContextManager.ManagedContext.CurrentContext.GetString("userFName", "", true),
            };
        }

        public static string GetCurrentUserFID()
        {
            return WorkflowContextManager.ManagedContext.CurrentContext.GetString("userFID", "", true);
        }

        public static string GetCurrentUserIDOnly()
        {
            string fid = WorkflowContextManager.ManagedContext.CurrentContext.GetString("userFID", "", true);
            // Passes the full "userFID" value through StringUtils.GetFileNameOnly, whereas
            // GetCurrentUserID passes it to GetFileName with '/'.
            return StringUtils.GetFileNameOnly(fid);
        }

        public static string GetCurrentUserID()
        {
            string fid = WorkflowContextManager.ManagedContext.CurrentContext.GetString("userFID", "", true);
            return StringUtils.GetFileName(fid, '/');
        }

        public static string GetCurrentUserFName()
        {
            return WorkflowContextManager.ManagedContext.CurrentContext.GetString("userFName", "", true);
        }

        public static string GetCurrentUserName()
        {
            // Applies the same GetFileName call with '/' to "userFName" that GetCurrentUserID
            // applies to "userFID".
            return StringUtils.GetFileName(WorkflowContextManager.ManagedContext.CurrentContext.GetString("userFName", "", true), '/');
        }

        #region TaskMessageReceiver获得人员列表快捷函数
        /// <summary>
        /// Each shortcut in this region delegates to NodeTask(), so it targets the node task when
        /// one is stored and the flow task otherwise; unit is passed through unchanged.
        /// </summary>
        public static List<TaskExecutor> GetPrevTaskCreators(string unit)
        {
            return NodeTask().GetPrevTaskCreators(unit);
        }

        public static List<TaskExecutor> GetPrevTaskExecutors(string unit)
        {
            return NodeTask().GetPrevTaskExecutors(unit, false);
        }

        public static List<TaskExecutor> GetActiveTaskExecutors(string unit)
        {
            // Identical to GetPrevTaskExecutors except that it passes true as the second argument.
            return NodeTask().GetPrevTaskExecutors(unit, true);
        }

        public static List<TaskExecutor> GetPrevTaskTerminators(string unit)
        {
            return NodeTask().GetPrevTaskTerminators(unit);
        }

        public static List<TaskExecutor> GetPrevTaskUrgers(string unit)
        {
            return NodeTask().GetPrevTaskUrgers(unit);
        }

        public static List<TaskExecutor> GetFlowCreator()
        {
            // Unlike the other flow-level lists, the creator list is returned without ID
            // deduplication.
            return NodeTask().GetFlowCreator();
        }

        public static List<TaskExecutor> GetFlowUrgers()
        {
            List<TaskExecutor> executors = NodeTask().GetFlowUrgers();
            return TaskOrgUtils.DistinctExecutorsByID(executors);
        }

        public static List<TaskExecutor> GetFlowExecutors()
        {
            List<TaskExecutor> executors = NodeTask().GetFlowExecutors();
            return TaskOrgUtils.DistinctExecutorsByID(executors);
        }

        public static List<TaskExecutor> GetActiveFlowExecutors()
        {
            List<TaskExecutor> executors = NodeTask().GetActiveFlowExecutors();
            return TaskOrgUtils.DistinctExecutorsByID(executors);
        }

        public static List<TaskExecutor> GetFlowTerminators()
        {
            List<TaskExecutor> executors = NodeTask().GetFlowTerminators();
            return TaskOrgUtils.DistinctExecutorsByID(executors);
        }

        public static List<TaskExecutor> GetFlowUsers()
        {
            // Executors and urgers are appended to the list returned by GetFlowTerminators, so
            // terminators come first. The combined list is then deduplicated by ID; NodeTask() is
            // resolved once per call, three times in all.
            List<TaskExecutor> users = NodeTask().GetFlowTerminators();
            List<TaskExecutor> executors = NodeTask().GetFlowExecutors();
            List<TaskExecutor> urgers = NodeTask().GetFlowUrgers();
            users.AddRange(executors);
            users.AddRange(urgers);
            return TaskOrgUtils.DistinctExecutorsByID(users);
        }

        #endregion
    }
}
