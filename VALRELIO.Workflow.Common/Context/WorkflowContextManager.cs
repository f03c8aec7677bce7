/*
 * Gives each thread its own lazily created manager, which holds the thread's current workflow
 * context. Each manager starts with a root context that has no parent, and ActionImpl.Run swaps
 * CurrentContext in and out around each action.
 */
using System;

namespace VALRELIO.Workflow.Common.Context
{
    /// <summary>
    /// 当前线程的工作流上下文管理器：CurrentContext 为正在运行的动作的上下文，没有动作时为线程的根上下文
    /// </summary>
    public class WorkflowContextManager
    {
        /// <summary>
        /// Each thread sees its own copy of this field. It is created in the getter on first
        /// access, because a field initializer for a ThreadStatic field would run on only one
        /// thread.
        /// </summary>
        [ThreadStatic]
        private static WorkflowContextManager _managedContext;

        public static WorkflowContextManager ManagedContext
        {
            get
            {
                if (_managedContext == null) _managedContext = new WorkflowContextManager();
                return _managedContext;
            }
        }

        /// <summary>
        /// The root context has no parent, so a lookup with inheritance ends here.
        /// </summary>
        private WorkflowContext _currentContext = new WorkflowContext(null);

        public WorkflowContext CurrentContext
        {
            get { return _currentContext; }
            set { _currentContext = value; }
        }
    }
}
