using System;
using System.Collections.Generic;

using VALRELIO.Workflow.Common;
using VALRELIO.Runtime.DataService;

namespace VALRELIO.Workflow.Tasks
{
	/// <summary>
	/// 任务Token,它标识了当前状态
	/// </summary>
	[Serializable]
	public class TaskToken : TaskAttributeObject
	{
		private Task _task;
		private Task _fromTask;
		private Task _toTask;

		protected override void DoInit()
		{
			ID = GSqlDataAccess.GetNextSequence( "VALRELIO.Workflow.Tasks.T_WF_TOKEN" ).ToString();
		}
		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="init"></param>
		public TaskToken( bool init = true )
			: base( init ) {
		}
		/// <summary>
		/// CloneTo
		/// </summary>
		/// <param name="token"></param>
		public void CloneTo( TaskToken token ) {
			base.CloneTo( token );
		}
		#region Fields

		/// <summary>
		/// ID
		/// </summary>
		public string ID {
			get { return GetStringAttribute( "F_ID" ); }
			set { SetStringAttribute( "F_ID", value ); }
		}
		/// <summary>
		/// Set Task Only
		/// </summary>
		/// <param name="task"></param>
		public void SetTaskOnly( Task task ) {
			_task = task;
			// This links the token to the task but writes neither F_TASK_ID nor F_FLOW_ID.
			_task.AddToken( this );
		}
		/// <summary>
		/// task
		/// </summary>
		public Task Task {
			get { return _task; }
			set {
				_task = value;
				_task.AddToken( this );
				SetStringAttribute( "F_TASK_ID", _task.ID );
				SetStringAttribute( "F_FLOW_ID", _task.FlowID );
			}
		}
		/// <summary>
		/// task id
		/// </summary>
		public string TaskID {
			get { return GetStringAttribute( "F_TASK_ID" ); }
		}
		/// <summary>
		/// Set
		/// </summary>
		/// <param name="task"></param>
		public void SetFromTaskOnly( Task task ) {
			_fromTask = task;
		}
		/// <summary>
		/// from task
		/// </summary>
		public Task FromTask {
			get {
				// Without a cached task, FromTaskID is resolved among the owning Task's children
				// on every read. The result is not cached.
				if( _fromTask == null ) {
					if( string.IsNullOrEmpty( FromTaskID ) ) return null;
					if( this.Task == null )return null;
					return Task.GetTaskInChildren( this.FromTaskID );
				} else return _fromTask;
			}
			set {
				_fromTask = value;
				// A null value throws when the ID is read.
				SetStringAttribute( "F_FROM_TASK_ID", _fromTask.ID );
			}
		}
		/// <summary>
		/// from task
		/// </summary>
		public string FromTaskID {
			get { return GetStringAttribute( "F_FROM_TASK_ID" ); }
		}
		/// <summary>
		/// Set
		/// </summary>
		/// <param name="task"></param>
		public void SetToTaskOnly( Task task ) {
			_toTask = task;
		}
		/// <summary>
		/// to task
		/// </summary>
		public Task ToTask {
			// Unlike FromTask, there is no fallback to ToTaskID, so this stays null until set in
			// this instance.
			get { return _toTask; }
			set {
				_toTask = value;
				SetStringAttribute( "F_TO_TASK_ID", _toTask.ID );
			}
		}
		/// <summary>
		/// to task
		/// </summary>
		public string ToTaskID {
			get { return GetStringAttribute( "F_TO_TASK_ID" ); }
		}
		/// <summary>
		/// content
		/// </summary>
		public string Content {
			get { return GetStringAttribute( "F_CONTENT" ); }
			set { SetStringAttribute( "F_CONTENT", value ); }
		}
		/// <summary>
		/// token owner
		/// </summary>
		public string Owner {
			get { return GetStringAttribute( "F_OWNER" ); }
			set { SetStringAttribute( "F_OWNER", value ); }
		}
		/// <summary>
		/// consume
		/// </summary>
		/// <param name="task"></param>
		public void Consume( Task task ) {
			// Setting ToTask first records ToTaskID, which makes Active false. FromTask may be
			// null when passed on as the previous task.
			ToTask = task;
			task.AddPervTask( FromTask );
		}
		/// <summary>
		/// Active
		/// </summary>
		public bool Active {
			// A token stays active until a target task ID is recorded.
			get { return string.IsNullOrEmpty( ToTaskID ); }
		}
		/// <summary>
		/// load variables from string
		/// </summary>
		/// <param name="str"></param>
		void DoLoadVariablesByString( string str ) {
			// Loading replaces all variables. Each ';' segment must have the form Name=Value,Type.
			// For example, "a=1,int;b=x,string" gives two variables.
			_variables.Clear();
			if( string.IsNullOrEmpty( str ) )return;
			string[] txtList = str.Split( ';' );
			for( int i = 0; i < txtList.Length; i++ ) {
				// Each loaded variable draws a new sequence ID.
				TaskVariable variable = new TaskVariable( true );
				variable.VariableString = txtList[i];
				_variables.Add( variable );
			}
		}
		/// <summary>
		/// save variables to string
		/// </summary>
		/// <returns></returns>
		string DoSaveVariablesToString() {
			// No variables gives null rather than "", and setting null back clears the list.
			if( _variables.Count == 0 )return null;
			string str = _variables[0].VariableString;

			for( int i = 1; i < _variables.Count; i++ ) {
				// A variable string containing ';' would be split into separate entries on reload.
				str = str + ";" + _variables[i].VariableString;
			}
			return str;
		}
		/// <summary>
		/// variables string
		/// </summary>
		public string VariablesString {
			get { return DoSaveVariablesToString(); }
			set { DoLoadVariablesByString( value ); }
		}

		List<TaskVariable> _variables = new List<TaskVariable>();
		/// <summary>
		/// AddVariable
		/// </summary>
		/// <param name="variable"></param>
		public void AddVariable( TaskVariable variable ) {
			_variables.Add( variable );
		}
		/// <summary>
		/// Variables
		/// </summary>
		public List<TaskVariable> Variables {
			// Returns the live list, so changes show up in VariablesString.
			get { return _variables; }
		}
		#endregion
	}
}
