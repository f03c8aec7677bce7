/*
 * Reassigns the executors of the current task's owner from the first next item of the task
 * control. With one executor, the owner's executor is replaced, or the live child already held by
 * that person is kept and the other active children are cancelled. With several executors,
 * matching live children are kept, a new executor child is added for each missing person and the
 * rest are cancelled. In serial mode the children are then chained in order. Nothing happens when
 * there is no next item or the item has no executors.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Tasks;


namespace VALRELIO.Workflow.TaskEngines.Actions
{
    public class ChangeAction: TaskAction
    {
        protected override string DoGetName() 
        { 
            return "change"; 
        }

        private void DoSetExecutor(Task task, TaskExecutor te)
        {
            task.SetExecutor(null);
            task.SetExecutor(te);
        }

        /// <summary>
        /// Creates a child under the parent, cloned from it, with kind Executor and the single
        /// given executor.
        /// </summary>
        private void DoNewExecutor(Task task, TaskExecutor te)
        {
            Task clone = new Task(true);
            task.CloneForNew(clone);
            clone.Kind = TaskKind.Executor;
            clone.Parent = task;
            clone.SetExecutor(te);
        }

        private void DoChangeOne(Task task, TaskControlItem item)
        {
            // Reassigning to the person who already holds the task changes nothing; only the
            // item's first executor is compared.
            if (item.Executors[0].ID.Equals(task.ExecutorFullID))
                return;

            // A task without children just has its executor cleared and then set to the new
            // person.
            if (task.Children.Count == 0)
            {
                task.SetExecutor(null);
                task.SetExecutor(item.Executors[0]);
            }
            else
            {
                //设置新执行人
                //先查找出已经由该人处理的任务，如果没有，就创造新任务
                //这里是不会有回历史的操作的
                Task taskEx = task.TryGetActiveExecutorTask(item.Executors[0]);
                // If no live child belongs to the new person, the task's executor is replaced and
                // every active child is cancelled; otherwise that child is kept and only the other
                // active children are cancelled.
                if (taskEx == null)
                {
                    task.SetExecutor(null);
                    task.SetExecutor(item.Executors[0]);
                    for (int i = 0; i < task.Children.Count; i++)
                        if (task.Children[i].Active)
                            task.Children[i].Cancel2(Executor, null);
                }
                else
                {
                    for (int i = 0; i < task.Children.Count; i++)
                        if (task.Children[i].Active && task.Children[i] != taskEx)
                            task.Children[i].Cancel2(Executor, null);
                }
            }
        }
        /// <summary>
        /// Copies the item's attributes onto the task, then reconciles the task's children with the
        /// item's executor list.
        /// </summary>
        private void DoChangeMulti(Task task, TaskControlItem item)
        {
            //这个部分的操作中，并不是完全的按照道理来执行的
            item.CopyAttributeTo(task, true, false);

            //没有子节点，清空执行人
            if (task.Children.Count == 0)
            {
                // With no children yet, the task itself loses its executor and one child is
                // created per listed executor; for example, three executors give three new
                // children.
                task.SetExecutor(null);

                //为每个执行人创造一样的子任务
                for (int i = 0; i < item.Executors.Count; i++)
                    DoNewExecutor(task, item.Executors[i]);
            }
            else
            {
                // Children still active for a listed executor are collected here, and new children
                // are created for the other executors.
                List<Task> okTasks = new List<Task>();

                //设置新执行人
                //先查找出已经由该人处理的任务，如果没有，就创造新任务
                for (int i = 0; i < item.Executors.Count; i++)
                {
                    Task child = task.TryGetActiveExecutorTask(item.Executors[i]);
                    if (child == null)
                        DoNewExecutor(task, item.Executors[i]);
                    else
                        okTasks.Add(child);
                }

                //取消掉其他任务
                for (int i = 0; i < task.Children.Count; i++)
                {
                    // Only active, non-new children outside okTasks are cancelled; for example,
                    // executors A and B replacing A and C keep A's child, create B's and cancel
                    // C's.
                    if (task.Children[i].Active && !task.Children[i].IsNew && !okTasks.Contains(task.Children[i]))
                        task.Children[i].Cancel2(Executor, null);
                }
            }

            //如果是串行的，则还需要设置子任务之间相互依赖，“多选”的父节点本身就意味着“或”
            if (task.ExecutionModeInSerial)
                DoChangeSequence(task, item);
        }
        /// <summary>
        /// 执行串行化操作，，这里是不会有回历史操作的
        /// </summary>
        /// <param name="task"></param>
        /// <param name="item"></param>
        private void DoChangeSequence(Task task, TaskControlItem item)
        {
            // Each child gets AddPervTask(null), and every child after the first also gets the
            // previous child, so executors A, B, C give the chain A, B, C; the child is used
            // without a null check, so every listed executor must have an active child here.
            Task pre = null;
            for (int i = 0; i < item.Executors.Count; i++)
            {
                Task child = task.TryGetActiveExecutorTask(item.Executors[i]);
                if (pre == null)
                    child.AddPervTask(null);
                else
                {
                    child.AddPervTask(null);
                    child.AddPervTask(pre);
                }
                pre = child;
            }
        }
         
        private void DoChangeTask(Task task, TaskControlItem item)
        {
            // One executor takes the single-person path and several take the multi-person path; an
            // item with no executors changes nothing.
            if (item.Executors.Count == 1)
                 DoChangeOne(task, item);
             else if (item.Executors.Count > 1)
                DoChangeMulti(task, item);
        }

        protected override void DoExecute()
        {
            // CheckActive runs before any change is made.
            Task.CheckActive();

            if (TaskControl.NextItems.Count == 0) return;

            Task owner = Task.GetOwnerTask();
            // The change applies to the owner task rather than the task itself, using only the
            // first next item.
            DoChangeTask(owner, TaskControl.NextItems[0]);
        }

    }
}
