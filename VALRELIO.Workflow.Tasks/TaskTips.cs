/*
 * Keeps a workflow task's tip as named attribute values in the base object: timing, mode and
 * message fields. DoInit takes a fresh ID from a database sequence. Assigning Task links the tip
 * to that task and copies the task and flow IDs into the record.
 */
using System;

using VALRELIO.Workflow.Common;
using VALRELIO.Runtime.DataService;
using VALRELIO.Runtime.DataObject;

namespace VALRELIO.Workflow.Tasks
{
	/// <summary>
	/// task tips
	/// </summary>
	[Serializable]
	public class TaskTips : TaskAttributeObject
	{
		/// <summary>
		/// This is only the in-memory link. What gets stored is the F_TASK_ID and F_FLOW_ID values
		/// that the Task setter writes.
		/// </summary>
		private Task _task;

		protected override void DoInit()
		{
			// Takes the next value of the tips sequence and stores it as text under F_ID.
			ID = GSqlDataAccess.GetNextSequence("VALRELIO.Workflow.Tasks.T_WF_TIPS").ToString();
		}
		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="init"></param>
		public TaskTips( bool init = true ) : base( init ) {
		}
		/// <summary>
		/// task
		/// </summary>
		public Task Task {
			get { return _task; }
			// Assigning null throws at AddTips before any attribute is written. The getter returns
			// only this field, so a tip loaded from its attributes has no Task until one is
			// assigned.
			set {
				_task = value;
				_task.AddTips( this );
				SetStringAttribute( "F_TASK_ID", _task.ID );
				SetStringAttribute( "F_FLOW_ID", _task.FlowID );
			}
		}

		public string ID {
			get { return GetStringAttribute( "F_ID" ); }
			set { SetAttributeObject( "F_ID", value ); }
		}

		public DateTime StartTime {
			get { return GetDateTimeAttribute( "F_START_TIME" ); }
			set { SetAttributeObject( "F_START_TIME", value ); }
		}

		/// <summary>
		/// Stored under F_TIME_SNAP, and written with the TimeSpan setter rather than
		/// SetAttributeObject like the other fields.
		/// </summary>
		public TimeSpan TimeSpan {
			get { return GetTimeSpanAttribute( "F_TIME_SNAP" ); }
			set { SetTimeSpanAttribute( "F_TIME_SNAP", value ); }
		}

		public DateTime EndTime {
			get { return GetDateTimeAttribute( "F_END_TIME" ); }
			set { SetAttributeObject( "F_END_TIME", value ); }
		}

		public string Mode {
			get { return GetStringAttribute( "F_MODE" ); }
			set { SetAttributeObject( "F_MODE", value ); }
		}

		public string Topics {
			get { return GetStringAttribute( "F_TOPICS" ); }
			set { SetAttributeObject( "F_TOPICS", value ); }
		}

		public string Content {
			get { return GetStringAttribute( "F_CONTENT" ); }
			set { SetAttributeObject( "F_CONTENT", value ); }
		}

		public string Receiver {
			get { return GetStringAttribute( "F_RECEIVER" ); }
			set { SetAttributeObject( "F_RECEIVER", value ); }
		}

		public string Hotkey {
			get { return GetStringAttribute( "F_HOTKEY" ); }
			set { SetAttributeObject( "F_HOTKEY", value ); }
		}

		public object GetValue() {
			return null;
		}
	}
}
