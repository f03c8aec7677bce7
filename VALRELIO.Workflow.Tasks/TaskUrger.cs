/*
 * Records one reminder sent about a task as attribute values: the task and flow IDs, the content,
 * the sender and a kind. Setting Task links the record both ways. SetUrger fills the sender fields
 * from a TaskExecutor, and Cancel marks the record by overwriting the sender's ID and full name.
 */
using System;
using VALRELIO.Runtime.DataService;

namespace VALRELIO.Workflow.Tasks
{
    [Serializable]
    public class TaskUrger : TaskAttributeObject
    {
        /// <summary>
        /// Takes the next value of the named sequence through GSqlDataAccess as this record's ID.
        /// The constructor passes init on to the base.
        /// </summary>
        protected override void DoInit()
        {
            ID = GSqlDataAccess.GetNextSequence("VALRELIO.Workflow.Tasks.T_WF_URGER").ToString();
        }

        public TaskUrger(bool init = true)
            : base(init)
        {
        }

        public String ID
        {
            get { return GetStringAttribute("F_ID", null); }
            set { SetStringAttribute("F_ID", value); }
        }

        private Task _task;

        public Task Task
        {
            get { return _task; }
            // Registers this urger with the task, then copies the task's ID and FlowID as they are
            // at that moment. A null value throws at AddUrger.
            set
            {
                _task = value;
                _task.AddUrger(this);
                SetStringAttribute("F_TASK_ID", _task.ID);
                SetStringAttribute("F_FLOW_ID", _task.FlowID);
            }
        }

        public String TaskID { get { return GetStringAttribute("F_TASK_ID", null); } }

        /// <summary>
        /// 催办信息
        /// </summary>
        public String Content { get { return GetStringAttribute("F_CONTENT", null); } set { SetStringAttribute("F_CONTENT", value); } }

        public String UrgerFullID
        {
            get { return GetStringAttribute("F_URGER_FID", null); }
            set { SetStringAttribute("F_URGER_FID", value); }
        }

        public String UrgerFullName
        {
            get { return GetStringAttribute("F_URGER_FNAME", null); }
            set { SetStringAttribute("F_URGER_FNAME", value); }
        }

        public String UrgerName
        {
            get { return GetStringAttribute("F_URGER_NAME", null); }
            set { SetStringAttribute("F_URGER_NAME", value); }
        }

        public String UrgerDptName
        {
            get { return GetStringAttribute("F_URGER_DPTNAME", null); }
            set { SetStringAttribute("F_URGER_DPTNAME", value); }
        }

        public String Kind
        {
            get { return GetStringAttribute("F_KIND", null); }
            set { SetStringAttribute("F_KIND", value); }
        }

        public void SetUrger(TaskExecutor executor)
        {
            UrgerFullID = executor.ID;
            UrgerFullName = executor.Name;
            String userName, deptName;
            // Gets the separate user and department names from the executor's ID and full name,
            // for their own columns.
            TaskOrgUtils.GetUserAndDeptName(executor.ID, executor.Name, out userName, out deptName);
            UrgerName = userName;
            UrgerDptName = deptName;
            Kind = "Urger";
        }

        public TaskExecutor GetUrger()
        {
            return new TaskExecutor { ID = UrgerFullID, Name = UrgerFullName };
        }

        /// <summary>
        /// Only the sender ID and full name become "Cancel". The user name, department and Kind
        /// stay, and GetUrger afterwards returns an executor whose ID is "Cancel".
        /// </summary>
        public void Cancel()
        {
            UrgerFullID = "Cancel";
            UrgerFullName = "Cancel";
        }
    }
}
