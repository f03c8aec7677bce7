using System;
using System.Collections.Generic;

using VALRELIO.Workflow.Common;
using VALRELIO.Runtime.DataService;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.Serialization.Json;

namespace VALRELIO.Workflow.Tasks
{
	/// <summary>
	/// task attribute
	/// </summary>
	[Serializable]
	public class TaskProphet : TaskAttributeObject
	{
		private Task _task;
		private List<TaskControlItem> _items;

		int _count;
		protected override void DoInit()
		{
			// The ID is the next value of this sequence, drawn whenever the base type runs
			// initialisation.
			ID = GSqlDataAccess.GetNextSequence("VALRELIO.Workflow.Tasks.T_WF_PROPHET").ToString();
		}
		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="init"></param>
		public TaskProphet( bool init = true ) : base( init ) {
		}
		/// <summary>
		/// CloneTo
		/// </summary>
		/// <param name="token"></param>
		public void CloneTo( TaskToken token )
		{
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
			// This links both sides but does not write F_TASK_ID or F_FLOW_ID, unlike the Task
			// setter.
			_task = task;
			_task.AddProphet( this );
		}
		/// <summary>
		/// task
		/// </summary>
		public Task Task {
			get { return _task; }
			// This registers the prophet with the task and copies its IDs. A null value throws.
			set {
				_task = value;
				_task.AddProphet( this );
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
		/// content
		/// </summary>
		string Content {
			get { return GetStringAttribute( "F_CONTENT" ); }
			set { SetStringAttribute( "F_CONTENT", value ); }
		}
		#endregion
		#region processor for control items
		List<TaskControlItem> DoLoadItemsByContent() {
			List<TaskControlItem> items = new List<TaskControlItem>();
			// Null or empty content yields an empty list without calling the deserializer.
			if( string.IsNullOrEmpty( Content ) )return items;
			TaskControlItem[] list = JSONHelper.DeserializeToObject<TaskControlItem[]>( Content );

			for( int i = 0; i < list.Length; i++ )items.Add( list[i] );
			return items;
		}
		void DoSaveItemsToContent( List<TaskControlItem> items ) {
			// An empty list is stored as "" rather than "[]", which the load path treats as no
			// items.
			if( items.Count == 0 )Content = "";
			else {
				Content = JSONHelper.SerializeToJsonString( items.ToArray() );
			}
		}
		private List<TaskControlItem> InternalItems {
			get {
				// Content is parsed only on first access and cached. Every later change goes
				// through this list and is written back.
				if( _items == null ) _items = DoLoadItemsByContent();
				return _items;
			}
		}
		/// <summary>
		/// add a control item
		/// </summary>
		/// <param name="item"></param>
		public void AddItem( TaskControlItem item ) {
			// Each mutation reserializes the whole list into Content.
			InternalItems.Add( item );
			DoSaveItemsToContent( InternalItems );
		}
		/// <summary>
		/// remove a control item
		/// </summary>
		/// <param name="item"></param>
		public void RemoveItem( TaskControlItem item ) {
			// Content is rewritten even when the item was not in the list.
			InternalItems.Remove( item );
			DoSaveItemsToContent( InternalItems );
		}
		/// <summary>
		/// clear items
		/// </summary>
		public void ClearItems() {
			InternalItems.Clear();
			DoSaveItemsToContent( InternalItems );
		}
		/// <summary>
		/// items
		/// </summary>
		public TaskControlItem[] Items {
			// Returns a copy, so changing the array does not alter the stored items.
			get { return InternalItems.ToArray(); }
		}
		/// <summary>
		/// try to get control item by unit fcode
		/// </summary>
		/// <param name="unitFCode"></param>
		/// <returns></returns>
		public TaskControlItem TryGetTaskControlItem( string unitFCode ) {
			// The first match wins. A null unitFCode throws.
			for( int i = 0; i < InternalItems.Count; i++ )
				if( unitFCode.Equals( InternalItems[i].UnitFCode ) )return InternalItems[i];
			return null;
		}
		#endregion
	}
}
