/*
 * Each action owns a WorkflowContext whose parent is the thread's current context when the action
 * is constructed. Run makes that context current, calls the three hooks, and restores the previous
 * context in a finally block. Code inside the hooks therefore reads and writes the action's own
 * values first and falls back to outer ones.
 */
using System;

using VALRELIO.Workflow.Common.Context;

namespace VALRELIO.Workflow.Common.Actions
{
    /// <summary>
    /// 动作：在自己的上下文中依次执行 DoBeforeExecute、DoExecute、DoAfterExecute；
    /// 动作的上下文以创建时线程的当前上下文为上级
    /// </summary>
    public abstract class ActionImpl
    {
        /// <summary>
        /// The field initializer runs on the constructing thread. The parent is fixed at
        /// construction, not at Run, so an action built in one context and run in another still
        /// inherits from the first.
        /// </summary>
        private WorkflowContext _context = new WorkflowContext(WorkflowContextManager.ManagedContext.CurrentContext);

        protected abstract string DoGetName();

        protected abstract void DoExecute();

        protected virtual void DoBeforeExecute()
        {
        }

        protected virtual void DoAfterExecute()
        {
        }

        protected virtual string DoGetLogName()
        {
            return Name;
        }

        public string Name
        {
            get { return DoGetName(); }
        }

        internal string LogName
        {
            get { return DoGetLogName(); }
        }

        public IContext Context
        {
            get { return _context; }
        }

        internal void Run()
        {
            WorkflowContextManager manager = WorkflowContextManager.ManagedContext;
            WorkflowContext outer = manager.CurrentContext;
            // Setting the context before the hooks makes anything that reads CurrentContext inside
            // them, such as OrgUtils.GetCurrentUsers, see this action's context.
            manager.CurrentContext = _context;
            try
            {
                DoBeforeExecute();
                DoExecute();
                // DoAfterExecute is skipped when DoBeforeExecute or DoExecute throws.
                DoAfterExecute();
            }
            finally
            {
                // Putting the outer context back even on failure keeps a failed action's values
                // from leaking into the caller's context.
                manager.CurrentContext = outer;
            }
        }
    }
}
