/*
 * Describes one candidate performer of a task node. Its ID and Name are stored in an owned
 * OrgObject, alongside controller, must-select and selected flags.
 */
using System;
using VALRELIO.Workflow.Orgs;
using VALRELIO.Runtime.Serialization.Label;

namespace VALRELIO.Workflow.Tasks
{
    [Serializable]
    public class TaskExecutor
    {
        /// <summary>
        /// ID and Name read and write FullID and FullName of this one instance, and OrgObject
        /// returns that same instance, so an edit made through either side shows in the other.
        /// </summary>
        private OrgObject _org = new OrgObject();

        public String ID
        {
            get { return _org.FullID; }
            set { _org.FullID = value; }
        }

        public String Name
        {
            get { return _org.FullName; }
            set { _org.FullName = value; }
        }

        [SerializerIgnore]
        public OrgObject OrgObject
        {
            get { return _org; }
        }

        private bool _controller;


        /// <summary>
        /// 是否是操作人
        /// </summary>
        public bool Controller
        {
            get { return _controller; }
            set { _controller = value; }
        }

        private bool _mustSelect;

        public bool MustSelect
        {
            get { return _mustSelect; }
            set { _mustSelect = value; }
        }

        /// <summary>
        /// Starts false. TaskControlItem.SelectedExecutors sets it true for every executor.
        /// </summary>
        private bool _selected;

        public bool Selected
        {
            get { return _selected; }
            set { _selected = value; }
        }
    }
}
