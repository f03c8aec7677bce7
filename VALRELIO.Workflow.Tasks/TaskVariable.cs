/*
 * Stores one named, typed task variable as attribute values. VariableString converts it to and
 * from a single "Name=Value,Type" string.
 */
using System;
using VALRELIO.Runtime.DataService;

namespace VALRELIO.Workflow.Tasks
{
    [Serializable]
    public class TaskVariable : TaskAttributeObject
    {
        protected override void DoInit()
        {
            ID = GSqlDataAccess.GetNextSequence("VALRELIO.Workflow.Tasks.T_WF_VARIABLE").ToString();
        }

        public TaskVariable(bool init = true)
            : base(init)
        {
        }

        private Task _task;

        public Task Task
        {
            get { return _task; }
            // Registers the variable with the task, then copies the task's ID and FlowID as they
            // are at that moment.
            set
            {
                _task = value;
                _task.AddVariable(this);
                SetStringAttribute("F_TASK_ID", _task.ID);
                SetStringAttribute("F_FLOW_ID", _task.FlowID);
            }
        }

        public String ID
        {
            get { return GetStringAttribute("F_ID", null); }
            set { SetAttributeObject("F_ID", value); }
        }

        public String Name
        {
            get { return GetStringAttribute("F_NAME", null); }
            set { SetAttributeObject("F_NAME", value); }
        }

        public String Type
        {
            get { return GetStringAttribute("F_TYPE", null); }
            set { SetAttributeObject("F_TYPE", value); }
        }

        public String Value
        {
            get { return GetStringAttribute("F_VALUE", null); }
            set { SetAttributeObject("F_VALUE", value); }
        }

        public object GetValue()
        {
            return null;
        }

        /// <summary>
        /// Splits at the first '=' and at the last ',' after it, so Value may contain '=' and ','
        /// but Type cannot contain ','. For example, "rate=1,5,double" gives Name "rate", Value
        /// "1,5" and Type "double". The input must contain '=' and a later ','; otherwise indexing
        /// or Substring throws.
        /// </summary>
        private void DoLoadFromString(string str)
        {
            var parts = str.Split(new[] { '=' }, 2);
            Name = parts[0];
            var comma = parts[1].LastIndexOf(',');
            Value = parts[1].Substring(0, comma);
            Type = parts[1].Substring(comma + 1);
        }

        /// <summary>
        /// Returns null when Name is empty. A null Value or Type is written as an empty string.
        /// </summary>
        private string DoSaveToString()
        {
            if (String.IsNullOrEmpty(Name))
                return null;
            return String.Format("{0}={1},{2}", Name, Value, Type);
        }

        public string VariableString
        {
            get { return DoSaveToString(); }
            set { DoLoadFromString(value); }
        }
    }
}
