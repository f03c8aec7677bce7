/*
 * Models workflow routing as a tree of TaskControlItem nodes. Each node holds its executors and
 * urgers, a list of successor nodes, a back link to its predecessor, and flags saying whether it
 * is selected and whether it must be selected. SetPrevItem hangs a node under a predecessor,
 * replacing any Flow-kind successors there, and then works out the node's selection flags from the
 * predecessor's MustSelectCount and MustSelectUnits. Children and Nexts walk the successors, and
 * DeleteUnSelected prunes unselected branches. The parallel mode and Alloc are single strings that
 * boolean properties read and write, and TaskControl adds read-only and save flags for the root
 * node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Runtime.Serialization.Label;

namespace VALRELIO.Workflow.Tasks
{
    [Serializable]
    public partial class TaskControlItem : BaseTask
    {
        /// <summary>
        /// The base is built with true, and ChangeLog is then switched off for every new node.
        /// </summary>
        public TaskControlItem()
            : base(true)
        {
            ChangeLog = false;
        }

        private string _alloc;
        public string Alloc { get { return _alloc; } set { _alloc = value; } }

        /// <summary>
        /// Reads true only when Alloc is exactly "independent". Setting it to false clears Alloc to
        /// null even if Alloc held some other value.
        /// </summary>
        [SerializerIgnore]
        public bool AllocIndependent
        {
            get
            {
                if (string.IsNullOrEmpty(_alloc))
                    return false;
                return _alloc.Equals("independent");
            }
            set
            {
                _alloc = null;
                if (value)
                    _alloc = "independent";
            }
        }

        /// <summary>
        /// 创建新的任务
        /// </summary>
        private bool _createTask = true;

        /// <summary>
        /// 新任务必选
        /// </summary>
        private bool _mustSelect = true;

        /// <summary>
        /// Starts true. DoSelected overwrites it whenever the node is linked under a predecessor.
        /// </summary>
        private bool _selected = true;

        private List<String> _outputNodes = new List<string>();

        private List<String> _mustSelectUnits = new List<String>();

        /// <summary>
        /// DoSelected reads this on the predecessor. -1 means inherit the predecessor's MustSelect.
        /// 0 means successors are optional. A positive n means successors are mandatory only while
        /// the predecessor has at most n Nexts.
        /// </summary>
        private int _mustSelectCount = 1;

        private List<TaskExecutor> _executors = new List<TaskExecutor>();

        private List<TaskExecutor> _urgers = new List<TaskExecutor>();

        #region returnValueItems 流转控制

        /// <summary>
        /// 下一项目类型
        /// </summary>
        private string _nextKind = "";

        /// <summary>
        /// Successor list. It is shared with DoSetPrev, which edits the predecessor's list, and
        /// with DeleteUnSelected, which prunes it.
        /// </summary>
        private List<TaskControlItem> _nextItems = new List<TaskControlItem>();

        /// <summary>
        /// 前置节点
        /// </summary>
        private List<TaskControlItem> _predefineds = new List<TaskControlItem>();

        /// <summary>
        /// Unlike the other lists this starts as null, so readers of Notices must handle null.
        /// </summary>
        private List<TaskControlItem> _notices = null;
        #endregion

        #region ccItems
        private TaskControlItem _cc = null;
        #endregion

        #region 任务操作方法

        /// <summary>
        /// Linear search using exact, case-sensitive string equality. Returns the first executor
        /// with that ID, or null.
        /// </summary>
        public TaskExecutor TryGetExecutor(String id)
        {
            for (var a = 0; a < _executors.Count; a++)
                if (_executors[a].ID.Equals(id))
                    return _executors[a];
            return null;
        }

        /// <summary>
        /// Adds only executors whose ID is not yet present; ones already present are left
        /// unchanged. Each added executor is seen by later lookups, so an ID repeated in the
        /// incoming list is added once.
        /// </summary>
        public void MergeExecutors(List<TaskExecutor> executors)
        {
            for (var a = 0; a < executors.Count; a++)
            {
                var existing = TryGetExecutor(executors[a].ID);
                if (existing == null)
                    _executors.Add(executors[a]);
            }
        }

        /// <summary>
        /// Sets Selected on every executor. MustSelect is left unchanged.
        /// </summary>
        public void SelectedExecutors()
        {
            for (int a = 0; a < Executors.Count; a++)
                Executors[a].Selected = true;
        }

        public List<TaskExecutor> Executors
        {
            get { return _executors; }
            set { _executors = value; }
        }

        public List<TaskExecutor> Urgers
        {
            get { return _urgers; }
            set { _urgers = value; }
        }

        #region 并行任务属性

        /// <summary>
        /// 并行任务相关的任务运行
        /// </summary>
        private String _parallel;

        /// <summary>
        /// Returns true only when the single stored mode equals the given name.
        /// </summary>
        private bool DoGetParallel(String parallel)
        {
            if (String.IsNullOrEmpty(_parallel))
                return false;
            if (_parallel.Equals(parallel))
                return true;
            return false;
        }

        /// <summary>
        /// Setting true overwrites any other mode, so at most one of the four boolean modes reads
        /// true. Setting false clears the mode only if it matches. For example, FillParallel = true
        /// followed by CancelParallel = false leaves "fill".
        /// </summary>
        private void DoSetParallel(String parallel, bool value)
        {
            if (value)
                _parallel = parallel;
            else
            {
                if (String.IsNullOrEmpty(_parallel))
                    return;
                if (_parallel.Equals(parallel))
                    _parallel = null;
            }
        }

        /// <summary>
        /// This raw string is the only state; CancelParallel, FillParallel, JoinParallel and
        /// WaitParallel all read and write it.
        /// </summary>
        public String Parallel
        {
            get { return _parallel; }
            set { _parallel = value; }
        }

        [SerializerIgnore]
        public bool CancelParallel
        {
            get { return DoGetParallel("cancel"); }
            set { DoSetParallel("cancel", value); }
        }

        [SerializerIgnore]
        public bool FillParallel
        {
            get { return DoGetParallel("fill"); }
            set { DoSetParallel("fill", value); }
        }

        [SerializerIgnore]
        public bool JoinParallel
        {
            get { return DoGetParallel("join"); }
            set { DoSetParallel("join", value); }
        }

        [SerializerIgnore]
        public bool WaitParallel
        {
            get { return DoGetParallel("wait"); }
            set { DoSetParallel("wait", value); }
        }
        #endregion

        #region 协办属性

        private int _executorCount;
        public int ExecutorCount
        {
            get { return _executorCount; }
            set { _executorCount = value; }
        }
        #endregion

        public bool CreateTask
        {
            get { return _createTask; }
            set { _createTask = value; }
        }

        public List<String> OutputNodes
        {
            get { return _outputNodes; }
        }

        public bool MustSelect
        {
            get { return _mustSelect; }
            set { _mustSelect = value; }
        }

        [SerializerIgnore]
        public List<String> MustSelectUnits
        {
            get { return _mustSelectUnits; }
        }

        public int MustSelectCount
        {
            get { return _mustSelectCount; }
            set { _mustSelectCount = value; }
        }

        public bool Selected
        {
            get { return _selected; }
            set { _selected = value; }
        }

        /// <summary>
        /// When _nextKind equals kind, collects successors that have CreateTask set. Any successor
        /// without CreateTask is replaced by its own matching successors, found recursively. For
        /// example, A→B(CreateTask false)→C,D gives [C, D] for A. On a kind mismatch it returns a
        /// new empty list; with no successors it returns the empty _nextItems list itself.
        /// </summary>
        private List<TaskControlItem> DoGetNexts(String kind)
        {
            if (_nextItems.Count == 0)
                return _nextItems;
            if (_nextKind.Equals(kind))
            {
                var items = new List<TaskControlItem>();
                for (var a = 0; a < _nextItems.Count; a++)
                    if (_nextItems[a].CreateTask)
                        items.Add(_nextItems[a]);
                    else
                        items.AddRange(_nextItems[a].DoGetNexts(kind));
                return items;
            }
            else
                return new List<TaskControlItem>();
        }

        /// <summary>
        /// 父级执行人员
        /// </summary>
        [SerializerIgnore]
        public List<TaskControlItem> Children { get { return DoGetNexts("parent"); } }

        /// <summary>
        /// Yields items only when NextKind is the empty string, while Children needs "parent", so
        /// at most one of the two is non-empty.
        /// </summary>
        [SerializerIgnore]
        public List<TaskControlItem> Nexts { get { return DoGetNexts(""); } }

        /// <summary>
        /// 下一节点对象的类型。
        /// </summary>
        public string NextKind
        {
            get { return _nextKind; }
            set { _nextKind = value; }
        }

        /// <summary>
        /// First detaches this node from its old predecessor's successor list. Then, if item is not
        /// null, it links the node under item. With a null item the node stays detached and its
        /// selection flags are left as they were.
        /// </summary>
        private void DoSetPrev(String kind, TaskControlItem item)
        {
            if (_prevItem != null)
            {
                _prevItem._nextItems.Remove(this);
                _prevItem = null;
            }
            _prevItem = item;
            if (item == null)
                return;
            
            // The loop runs backward so a removal does not skip the entry after it. Flow-kind
            // successors are dropped so that this node replaces them.
            for (var a = item._nextItems.Count - 1; a >= 0; a--)
                if (item._nextItems[a].Kind == TaskKind.Flow)
                    item._nextItems.Remove(item._nextItems[a]);
            item._nextItems.Add(this);
            // Runs after this node has been added, so the predecessor's Nexts count already
            // includes it.
            DoSelected();
        }

        /// <summary>
        /// With no predecessor, the node is selected and mandatory. Otherwise Selected first copies
        /// the predecessor's Selected. A unit listed in the predecessor's MustSelectUnits is then
        /// always mandatory. Otherwise the predecessor's MustSelectCount decides the outcome, as in
        /// the branches below.
        /// </summary>
        private void DoSelected()
        {
            if (_prevItem == null)
            {
                Selected = true;
                MustSelect = true;
                return;
            }
            Selected = _prevItem.Selected;
            if (_prevItem.MustSelectUnits.Contains(UnitFCode))
            {
                MustSelect = true;
                return;
            }
            if (_prevItem.MustSelectCount == -1)
            {
                MustSelect = _prevItem.MustSelect;
            }
            else if (_prevItem.MustSelectCount == 0)
            {
                MustSelect = false;
                // With a count of 0 and no listed units, the node stays selected but optional. If
                // units are listed, every unit that is not listed is also deselected.
                if (_prevItem.MustSelectUnits.Count == 0)
                    return;
                Selected = false;
            }
            else
            {
                // For example, with MustSelectCount 2, a predecessor with 2 Nexts makes each of
                // them mandatory. With 3 Nexts, a newly linked node becomes optional and
                // unselected.
                if (_prevItem.Nexts.Count <= _prevItem.MustSelectCount)
                {
                    MustSelect = true;
                    return;
                }
                MustSelect = false;
                Selected = false;
            }
        }

        /// <summary>
        /// This is the only member here that updates both directions of the link and recomputes the
        /// selection flags.
        /// </summary>
        public void SetPrevItem(TaskControlItem prev)
        {
            DoSetPrev(_nextKind, prev);
        }

        private TaskControlItem _prevItem;
        /// <summary>
        /// Assigning this only sets the back link. It neither edits any NextItems list nor
        /// recomputes the selection flags.
        /// </summary>
        [SerializerIgnore]
        public TaskControlItem PrevItem
        {
            get { return _prevItem; }
            set { _prevItem = value; }
        }


        public List<TaskControlItem> NextItems
        {
            get { return _nextItems; }
            set { _nextItems = value; }
        }

        /// <summary>
        /// 设置从前置节点
        /// </summary>
        public List<TaskControlItem> Predefineds
        {
            get { return _predefineds; }
            set { _predefineds = value; }
        }

        public List<TaskControlItem> Notices
        {
            get { return _notices; }
            set { _notices = value; }
        }
        #endregion

        #region CC
        /// <summary>
        /// 抄送接收对象
        /// </summary>
        public TaskControlItem CC
        {
            get { return _cc; }
            set { _cc = value; }
        }
        #endregion

        #region 任务操作方法

        /// <summary>
        /// No duplicate check, unlike MergeExecutors. The new executor keeps Selected and
        /// MustSelect false.
        /// </summary>
        public void AddExecutor(String id, string name)
        {
            Executors.Add(new TaskExecutor { ID = id, Name = name });
        }

        public void AddExecutor(TaskExecutor te)
        {
            Executors.Add(te);
        }

        /// <summary>
        /// 删除未选中的任务节点
        /// </summary>
        public void DeleteUnSelected()
        {
            // The loop runs backward so removals do not shift entries still to be visited.
            // Selected successors are pruned recursively; an unselected one is dropped together
            // with its whole subtree.
            for (int a = _nextItems.Count - 1; a >= 0; a--)
            {
                if (_nextItems[a].Selected)
                    _nextItems[a].DeleteUnSelected();
                else
                    _nextItems.Remove(_nextItems[a]);
            }
        }
        #endregion
    }

    public partial class TaskControlItem
    {
        private bool _adhoc;
        private bool _jump;
        private bool _end;

        [SerializerIgnore]
        public bool Adhoc
        {
            get { return _adhoc; }
            set { _adhoc = value; }
        }
        [SerializerIgnore]
        public bool Jump
        {
            get { return _jump; }
            set { _jump = value; }
        }
        public bool End
        {
            get { return _end; }
            set { _end = value; }
        }


        private String _tips;

        #region 冗余数据
        private String _taskID;
        public String TaskID
        {
            get { return _taskID; }
            set { _taskID = value; }
        }
        #endregion

        /// <summary>
        /// Searches the raw NextItems, ignoring NextKind and CreateTask. unitFCode must not be
        /// null, because Equals is called on it.
        /// </summary>
        public TaskControlItem TryGetNextByUnit(string unitFCode)
        {
            for (var a = 0; a < NextItems.Count; a++)
                if (unitFCode.Equals(NextItems[a].UnitFCode))
                    return NextItems[a];
            return null;
        }

        #region 定义的属性
        /// <summary>
        /// Removes a fixed set of attribute keys through the base class: IDs, kind, times, sponsor,
        /// creator, executor, terminator, status, result, trigger, hotkey and lock.
        /// </summary>
        public void ClearUnknownAttribute()
        {
            base.ClearAttribute("F_ID");
            base.ClearAttribute("F_FLOW_ID");
            base.ClearAttribute("F_PARENT_ID");
            base.ClearAttribute("F_PREV_ID");
            base.ClearAttribute("F_NEXT_ID");
            base.ClearAttribute("F_KIND");
            base.ClearAttribute("F_SPONSO_TIME");
            base.ClearAttribute("F_CREATE_TIME");
            base.ClearAttribute("F_OPEN_TIME");
            base.ClearAttribute("F_END_TIME");

            base.ClearAttribute("F_SPONSOR_FID");
            base.ClearAttribute("F_SPONSOR_FNAME");
            base.ClearAttribute("F_SPONSOR_DPTNAME");
            base.ClearAttribute("F_SPONSOR_NAME");

            base.ClearAttribute("F_CREATOR_FID");
            base.ClearAttribute("F_CREATOR_FNAME");
            base.ClearAttribute("F_CREATOR_DPTNAME");
            base.ClearAttribute("F_CREATOR_NAME");

            base.ClearAttribute("F_EXECUTOR_FID");
            base.ClearAttribute("F_EXECUTOR_FNAME");
            base.ClearAttribute("F_EXECUTOR_DPTNAME");
            base.ClearAttribute("F_EXECUTOR_NAME");

            base.ClearAttribute("F_CC_NAME");

            base.ClearAttribute("F_TERMINATOR_FID");
            base.ClearAttribute("F_TERMINATOR_FNAME");
            base.ClearAttribute("F_TERMINATOR_DPTNAME");
            base.ClearAttribute("F_TERMINATOR_NAME");

            base.ClearAttribute("F_STATUS");
            base.ClearAttribute("F_REMARK");
            base.ClearAttribute("F_RESULT");

            base.ClearAttribute("F_TRIGGER");
            base.ClearAttribute("F_HOTKEY");

            base.ClearAttribute("F_LOCK");

            // Runs after the clears, so afterwards ChangedAttributes lists nothing.
            ChangedAttributes.Clear();
        }

        #endregion
    }

    [Serializable]
    public class TaskControl : TaskControlItem
    {
        /// <summary>
        /// True when any raw successor exists, whatever its Selected, CreateTask or kind.
        /// </summary>
        public bool HaveAdvance { get { return NextItems.Count > 0; } }

        private bool _readOnly;
        public bool ReadOnly { get { return _readOnly; } set { _readOnly = value; } }

        private bool _save;
        public bool Save { get { return _save; } set { _save = value; } }
    }
}
