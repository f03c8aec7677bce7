/*
 * Models one workflow task as a node in two structures at once: a parent/child tree held in
 * _parent and _children, and a predecessor/successor graph held in _prevs and _nexts. Most scalar
 * values live as named F_ attributes through BaseTask accessors. Setting the executor, terminator,
 * result, remark or open time pushes names or values up the chain of parents. Status operations
 * such as Finish, Cancel, Back, Trans, Pause and Abort all go through Complete and then
 * UpdateStatus, which sets the status, runs a delegate on each task it touches and cascades to
 * parents, children and successors. Searches pass a predicate delegate to MatchChildren,
 * MatchPrevTasks or MatchNextTasks, and the clone methods rebuild the tree and re-link neighbours
 * by looking up PrevID and NextID in a dictionary keyed by ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.Data;
using System.Data.Common;

using VALRELIO.Runtime.DataService;

using VALRELIO.Workflow.Common;

using VALRELIO.Workflow.Orgs;


namespace VALRELIO.Workflow.Tasks
{
    ///<summary>
    ///工作流任务
    ///</summary>
    [Serializable]
    public class Task : BaseTask
    {
        /// <summary>
        /// 执行结果
        /// </summary>
        public string OperResult { get; set; }
        #region changed
        /// <summary>
        /// Returns true as soon as one token reports Changed; an empty token list counts as
        /// unchanged.
        /// </summary>
        private bool DoTokenChanged()
        {
            if (Tokens.Count == 0) return false;
            for (int i = 0; i < Tokens.Count; i++)
            {
                if (Tokens[i].Changed) return true;
            }
            return false;
        }

        /// <summary>
        /// Same scan as DoTokenChanged, applied to the prophet list.
        /// </summary>
        private bool DoProphetChanged()
        {
            if (Prophets.Count == 0) return false;
            for (int i = 0; i < Prophets.Count; i++)
            {
                if (Prophets[i].Changed) return true;
            }
            return false;
        }
        /// <summary>
        /// Widens BaseTask change detection: a task counts as changed when its own attributes
        /// changed or when any prophet or token did. Variables, tips and urgers are not checked
        /// here, so changes only in those do not make NeedSave true.
        /// </summary>
        protected override bool DoGetChanged()
        {
            if (base.DoGetChanged()) return true;
            return DoProphetChanged() || DoTokenChanged();
        }
        #endregion
        #region new
        /// <summary>
        /// Draws a new ID from the T_WF_TASK sequence and starts FlowID equal to that ID, so a lone
        /// task forms its own flow until the Parent setter overwrites FlowID with the parent's. The
        /// CreateTime setter also writes SponsoTime, so both timestamps start equal.
        /// </summary>
        protected override void DoInit()
        {
            ID = GSqlDataAccess.GetNextSequence("VALRELIO.Workflow.Tasks.T_WF_TASK").ToString();
            FlowID = ID;
            Type = TaskType.Task;
            Kind = TaskKind.Task;
            MessageKind = MessageKind.Task;
            CreateTime = DateTime.Now;
            Status = TaskStatus.Running;
            Priority = 0;
            Important = 0;
        }

        /// <summary>
        /// Public entry to DoInit; each call draws another sequence value and replaces the ID,
        /// status and timestamps.
        /// </summary>
        public void Init()
        {
            DoInit();
        }
        #endregion
        #region properties

        /// <summary>
        /// Shared by every Task instance and built once; ApplyChangeToChildren never copies these
        /// attribute names from a parent to its children.
        /// </summary>
        static private List<string> _privateAttributes;
        /// <summary>
        /// Holds "running", "end" or null, captured by Reset from DoGetNewRunning and read back by
        /// NewRunning and ToEnd.
        /// </summary>
        private string _runningChange;
        /// <summary>
        /// Plain in-memory flag behind Temp; it is not stored as an attribute.
        /// </summary>
        private bool _temp;

        /// <summary>
        /// Always changed through SetParentOnly, which keeps the parent's _children list in step
        /// with this reference.
        /// </summary>
        private Task _parent = null;
        private List<Task> _children = new List<Task>();

        /// <summary>
        /// Each link is stored on both ends: this task's _prevs and the other task's _nexts, or the
        /// reverse.
        /// </summary>
        private List<Task> _prevs = new List<Task>();
        private List<Task> _nexts = new List<Task>();

        /// <summary>
        /// Per-task child collections. The Clone methods copy them, and the Clear methods empty
        /// only this task's list.
        /// </summary>
        private List<TaskToken> _tokens = new List<TaskToken>();
        private List<TaskVariable> _variables = new List<TaskVariable>();
        private List<TaskTips> _tips = new List<TaskTips>();
        private List<TaskUrger> _urgers = new List<TaskUrger>();

        private List<TaskProphet> _prophets = new List<TaskProphet>();

        /// <summary>
        /// CloneSelfOnlyTo copies these two tables entry by entry with Hashtable.Add, which throws
        /// if the target already holds the same key.
        /// </summary>
        private Hashtable _properties = new Hashtable();
        private Hashtable _attributes = new Hashtable();
        #endregion
        #region 构造函数
        /// <summary>
        /// The init flag goes to BaseTask. The clone paths build targets with false and then copy
        /// values in, while DoNewExecutorTask passes true.
        /// </summary>
        public Task(bool init = true) : base(init)
        {
        }
        #endregion
        #region self basic fields
        /// <summary>
        /// Lazily builds the list: BaseTask's private names plus the timestamp fields and the
        /// sponsor, creator, executor and terminator identity fields. Because the static
        /// constructor calls this method, the list is normally built during the runtime's once-only
        /// type initialisation.
        /// </summary>
        static private List<String> GetPrivateAttributes()
        {
            if (Task._privateAttributes == null)
            {
                Task._privateAttributes = new List<string>();
                Task._privateAttributes.AddRange(BaseTask.GetPrivateAttributes());

                Task._privateAttributes.Add("F_SPONSO_TIME");

                Task._privateAttributes.Add("F_CREATE_TIME");

                Task._privateAttributes.Add("F_OPEN_TIME");
                Task._privateAttributes.Add("F_END_TIME");

                Task._privateAttributes.Add("F_SPONSOR_FID");
                Task._privateAttributes.Add("F_SPONSOR_ID");
                Task._privateAttributes.Add("F_SPONSOR_FNAME");
                Task._privateAttributes.Add("F_SPONSOR_DPTNAME");
                Task._privateAttributes.Add("F_SPONSOR_NAME");

                Task._privateAttributes.Add("F_CREATOR_FID");
                Task._privateAttributes.Add("F_CREATOR_ID");
                Task._privateAttributes.Add("F_CREATOR_FNAME");
                Task._privateAttributes.Add("F_CREATOR_DPTNAME");
                Task._privateAttributes.Add("F_CREATOR_NAME");

                Task._privateAttributes.Add("F_EXECUTOR_FID");
                Task._privateAttributes.Add("F_EXECUTOR_ID");
                Task._privateAttributes.Add("F_EXECUTOR_FNAME");
                Task._privateAttributes.Add("F_EXECUTOR_DPTNAME");
                Task._privateAttributes.Add("F_EXECUTOR_NAME");
                Task._privateAttributes.Add("F_CEXECUTOR_NAME");
                Task._privateAttributes.Add("F_CC_NAME");

                Task._privateAttributes.Add("F_TERMINATOR_FID");
                Task._privateAttributes.Add("F_TERMINATOR_ID");
                Task._privateAttributes.Add("F_TERMINATOR_FNAME");
                Task._privateAttributes.Add("F_TERMINATOR_DPTNAME");
                Task._privateAttributes.Add("F_TERMINATOR_NAME");
            }
            return Task._privateAttributes;
        }
        /// <summary>
        /// Forces GetPrivateAttributes to run when the type is first used; the empty if only
        /// discards the result.
        /// </summary>
        static Task()
        {
            if (Task.GetPrivateAttributes() == null) { }
        }
        /// <summary>
        /// Returns the shared static list itself, so any caller that changes it changes it for all
        /// tasks.
        /// </summary>
        protected override List<String> DoGetPrivateAttributes()
        {
            return Task.GetPrivateAttributes();
        }
        //
        public void SetParentOnly(Task task)
        {
            // Moves this task from one parent's child list to another's without touching ParentID,
            // FlowID or inherited values; null detaches it. Removing before adding keeps a task
            // from being listed under two parents, and calling it with the current parent moves
            // this task to the end of that parent's list.
            if (this._parent != null) this._parent._children.Remove(this);
            this._parent = task;
            if (this._parent != null) this._parent._children.Add(this);
        }
        public void SetParentOnly2(Task task)
        {
            // Uses a full Parent assignment, which also sets ParentID, FlowID and inherited
            // values, only when both tasks have the same Type; otherwise it only relinks. The task
            // argument must not be null because its Type is read.
            if (this.Type == task.Type) this.Parent = task;
            else this.SetParentOnly(task);
        }
        public void SetParentOnly3(Task task)
        {
            // Relinks this task as a sibling of the given task when that task has a parent, and as
            // its child otherwise; ParentID stays as it was.
            if (task.Parent == null) this.SetParentOnly(task);
            else this.SetParentOnly(task.Parent);
        }
        public void SetParentOnly4(Task task)
        {
            // A task with an empty ParentID is treated as an unpersisted child, so only the
            // in-memory link is made. When the given task has a ParentID, this task becomes its
            // real sibling through the full Parent setter.
            if (string.IsNullOrEmpty(task.ParentID))
            {
                if (task.Parent == null) this.SetParentOnly(task);
                else this.SetParentOnly(task.Parent);
            }
            else this.Parent = task.Parent;
        }
        //
        public void SetParent(Task task) {
            // Full assignment: this task becomes a real sibling of a nested task, or a real child
            // of a top-level task.
            if (task.Parent == null) this.Parent = task;
            else this.Parent = task.Parent;
        }
        //
        private void DoCopyValueFrom(Task task) {
            // Inherits values from a newly assigned parent. SponsoTime is always overwritten, and
            // every other field is copied only when this task's own value is zero or empty, so
            // values already set are kept.
            this.SponsoTime = task.SponsoTime;
            if (this.Priority == 0) this.Priority = task.Priority;
            if (this.ProcessVersion == 0) this.ProcessVersion = task.ProcessVersion;
            if (string.IsNullOrEmpty(ProcessName)) this.ProcessName = task.ProcessName;
            if (string.IsNullOrEmpty(this.ModuleFCode)) this.ModuleFCode = task.ModuleFCode;
            if (string.IsNullOrEmpty(this.ModuleFName)) this.ModuleFName = task.ModuleFName;
            // The five sponsor fields are copied as one group, and only when the sponsor full ID
            // is empty, so a sponsor is never assembled from parts of two people.
            if (string.IsNullOrEmpty(this.SponsorFullID))
            {
                this.SponsorFullID = task.SponsorFullID;
                this.SponsorFullName = task.SponsorFullName;
                this.SponsorName = task.SponsorName;
                this.SponsorID = task.SponsorID;
                this.SponsorDptName = task.SponsorDptName;
            }
            //
            if (string.IsNullOrEmpty(this.Key1)) this.Key1 = task.Key1;
            if (string.IsNullOrEmpty(this.Data1)) this.Data1 = task.Data1;
            if (string.IsNullOrEmpty(this.Key2)) this.Key2 = task.Key2;
            if (string.IsNullOrEmpty(this.Data2)) this.Data2 = task.Data2;
            string field;
            // i runs from 1 to 5 and builds four names per pass, such as F_EXPAND_SFIELD1 through
            // F_EXPAND_DFIELD5, which gives 20 extension attributes.
            for (int i = 1; i < 6; i++)
            {
                field = string.Format("F_EXPAND_SFIELD{0}", i.ToString());
                // Only keys the parent actually holds are copied, and only into slots where this
                // task's value is null.
                if (task.Attributes.ContainsKey(field))
                {
                    if (this.GetAttributeObject(field) == null) this.SetAttributeObject(field, task.GetAttributeObject(field));
                }
                field = string.Format("F_EXPAND_IFIELD{0}", i.ToString());
                if (task.Attributes.ContainsKey(field))
                {
                    if (this.GetAttributeObject(field) == null) this.SetAttributeObject(field, task.GetAttributeObject(field));
                }
                field = string.Format("F_EXPAND_LFIELD{0}", i.ToString());
                if (task.Attributes.ContainsKey(field))
                {
                    if (this.GetAttributeObject(field) == null) this.SetAttributeObject(field, task.GetAttributeObject(field));
                }
                field = string.Format("F_EXPAND_DFIELD{0}", i.ToString());
                if (task.Attributes.ContainsKey(field))
                {
                    if (this.GetAttributeObject(field) == null) this.SetAttributeObject(field, task.GetAttributeObject(field));
                }
            }
        }
        //
        public Task Parent
        {
            get
            {
                return this._parent;
            }

            set
            {
                // Relinks first, then writes ParentID and FlowID. Clearing the parent resets
                // ParentID but keeps FlowID and the values inherited earlier. Children already
                // under this task keep their old FlowID; only tasks assigned afterwards pick up
                // the new one.
                this.SetParentOnly(value);
                if (value == null)
                {
                    this.ParentID = null;
                }
                else
                {
                    this.ParentID = value.ID;
                    this.FlowID = value.FlowID;
                    DoCopyValueFrom(value);
                }
            }
        }
        /// <summary>
        /// The result depends only on this task's AdvanceTo. It climbs while each ancestor has the
        /// same AdvanceTo and returns the highest one that matches. For example, with A(x) over
        /// B(x) over C(x), calling on C returns A; if A held y instead, it returns B.
        /// </summary>
        public Task GetParentByAdvanceTo(string advance) {
            if (string.IsNullOrEmpty(this.AdvanceTo)) return this;
            Task curr = this;
            Task p = this;
            // p trails curr by one step, so it always holds the last task that still matched when
            // the loop stops at a mismatch or at the root.
            while (curr != null) {
                if (!this.AdvanceTo.Equals(curr.AdvanceTo)) break;
                p = curr;
                curr = curr.Parent;
            }
            return p;
        }
        /// <summary>
        /// 对child执行变更：对child中所有属性的初始化值不同的属性进行变更，不包含私有属性
        /// </summary>
        public void ApplyChangeToChildren()
        {
            // Pushes each changed, non-private attribute of this task into every direct child,
            // then recurses so each child passes its own ChangedAttributes further down.
            List<string> list = this.DoGetPrivateAttributes();
            foreach (KeyValuePair<string, Object> kv in this.ChangedAttributes)
            {
                if (list.Contains(kv.Key)) continue;
                // A rename is applied by substring replacement rather than by copying. For
                // example, if the parent is renamed from Review to Audit, a child named
                // Review-Alice becomes Audit-Alice.
                if (kv.Key.Equals("F_NAME"))
                {
                    for (int i = 0; i < this.Children.Count; i++)
                    {
                        Task child = this.Children[i];
                        // Children without a name are skipped so Replace is never called on null.
                        if (string.IsNullOrEmpty(child.Name)) continue;
                        child.Name = child.Name.Replace(this.GetOldStringAttribute("F_NAME"), this.Name);
                    }
                }
                else
                {
                    for (int i = 0; i < this.Children.Count; i++)
                    {
                        this.Children[i].SetAttributeObject(kv.Key, this.GetAttributeObject(kv.Key));
                    }
                }
            }
            // The recursion runs after all keys are applied at this level, so a child sees the
            // full set of values it received before it pushes its own changes.
            for (int i = 0; i < this.Children.Count; i++)
            {
                this.Children[i].ApplyChangeToChildren();
            }
        }
        public List<Task> Children
        {
            get
            {
                return this._children;
            }
        }
        public Boolean HaveRealChildren {
            get {
                // Returns true if at least one child has a ParentID. Children attached only with
                // SetParentOnly have none and do not count.
                if (this.Children.Count == 0) return false;
                for (int i = 0; i < this.Children.Count; i++) {
                     if (String.IsNullOrEmpty(this.Children[i].ParentID)) continue;
                     else return true;
                }
                return false;
            }
        }
        public List<Task> Prevs
        {
            get
            {
                return this._prevs;
            }
        }
        public List<Task> Nexts
        {
            get
            {
                return this._nexts;
            }
        }
        public void AddPervTaskOnly(Task prev)
        {
            // Links both ends without a duplicate check and without updating PrevID or NextID.
            this._prevs.Add(prev);
            prev._nexts.Add(this);
        }
        public void AddPervTask(Task prev)
        {
            // Passing null clears only this side: the removed predecessors still list this task in
            // their _nexts, and their NextID is unchanged.
            if (prev == null)
            {
                this._prevs.Clear();
                this.PrevID = null;
                return;
            }
            // Adding the same predecessor twice is ignored.
            if (this._prevs.Contains(prev)) return;
            this._prevs.Add(prev);
            prev._nexts.Add(this);
            // PrevID records a single predecessor. When a second one is added, PrevID is set to
            // null and every predecessor's NextID points here instead, so a join is stored on the
            // predecessors' side. For example, C gets A and then B: first C.PrevID=A, then
            // C.PrevID=null with A.NextID=C and B.NextID=C.
            if (this._prevs.Count == 1)
            {
                this.PrevID = prev.ID;
            }
            else
            {
                this.PrevID = null;
                for (int i = 0; i < this._prevs.Count; i++)
                {
                    Task task = this._prevs[i];
                    task.NextID = this.ID;
                }
            }
        }
        public void AddNextTaskOnly(Task next)
        {
            this._nexts.Add(next);
            next._prevs.Add(this);
        }
        public void AddNextTask(Task next)
        {
            // Mirror of AddPervTask: passing null clears only this side's _nexts and NextID.
            if (next == null)
            {
                this._nexts.Clear();
                this.NextID = null;
                return;
            }
            if (this._nexts.Contains(next)) return;
            this._nexts.Add(next);
            next._prevs.Add(this);
            // With several successors, the split is recorded by setting each successor's PrevID to
            // this task, and this task's NextID becomes null.
            if (this._nexts.Count == 1)
            {
                this.NextID = next.ID;
            }
            else
            {
                this.NextID = null;
                for (int i = 0; i < this._nexts.Count; i++)
                {
                    Task task = this._nexts[i];
                    task.PrevID = this.ID;
                }
            }
        }
        public bool HaveSponsoTime
        {
            get
            {
                // Tests only whether the key is present; a stored value of any kind counts.
                return this.ContainsKey("F_SPONSO_TIME");
            }
        }
        /// <summary>
        /// 启动时间
        /// </summary>
        public DateTime SponsoTime
        {
            get
            {
                return this.GetDateTimeAttribute("F_SPONSO_TIME");
            }
            set
            {
                this.SetDateTimeAttribute("F_SPONSO_TIME", value);
            }
        }
        /// <summary>
        /// 任务创建时间
        /// </summary>
        public DateTime CreateTime
        {
            get
            {
                return this.GetDateTimeAttribute("F_CREATE_TIME");
            }
            set
            {
                this.SetDateTimeAttribute("F_CREATE_TIME", value);
                // Creation time also becomes the sponsor time, so a new task is sponsored at the
                // moment it is created.
                this.SponsoTime = value;
            }
        }
        /// <summary>
        /// 是否有开始时间
        /// </summary>
        public bool HaveStartTime
        {
            get
            {
                return this.ContainsKey("F_START_TIME");
            }
        }
        public bool HaveStartTime2 {
            get {
                // A stored DateTime.MinValue counts as no start time.
                return this.HaveStartTime && this.StartTime != DateTime.MinValue;
            }
        }
        private void DoRefreshParentStartTime()
        {
            // Copies StartTime up through real ancestors, meaning those reached through a
            // ParentID, and stops at the first one that already has an F_START_TIME key.
            if (this.Parent == null) return;
            if (string.IsNullOrEmpty(this.ParentID)) return;
            if (this.Parent.HaveStartTime) return;
            // The parent's StartTime is assigned before the climb continues, so each level passes
            // on the same value.
            this.Parent.StartTime = this.StartTime;
            this.Parent.DoRefreshParentStartTime();
        }
        /// <summary>
        /// 是否有打开时间
        /// </summary>
        public bool HaveOpenTime
        {
            get
            {
                return this.ContainsKey("F_OPEN_TIME");
            }
        }
        public bool HaveOpenTime2 {
            get {
                return this.HaveOpenTime && this.OpenTime != DateTime.MinValue;
            }
        }
        private void DoRefreshParentOpenTime()
        {
            // Uses HaveOpenTime2, so an ancestor whose stored open time is MinValue is overwritten
            // as if it had none.
            if (this.Parent == null) return;
            if (string.IsNullOrEmpty(this.ParentID)) return;
            if (this.Parent.HaveOpenTime2) return;
            this.Parent.OpenTime = this.OpenTime;
            this.Parent.DoRefreshParentOpenTime();
        }
        /// <summary>
        /// 打开时间
        /// </summary>
        public DateTime OpenTime
        {
            get
            {
                return this.GetDateTimeAttribute("F_OPEN_TIME");
            }
            set
            {
                // Opening any task marks each real ancestor that has no usable open time as opened
                // at the same moment.
                this.SetDateTimeAttribute("F_OPEN_TIME", value);
                this.DoRefreshParentOpenTime();
            }
        }
        /// <summary>
        /// 完成时间
        /// </summary>
        public DateTime EndTime
        {
            get
            {
                return this.GetDateTimeAttribute("F_END_TIME");
            }
            set
            {
                this.SetDateTimeAttribute("F_END_TIME", value);
            }
        }

        /// <summary>
        /// 启动人全ID
        /// </summary>
        public string SponsorFullID {
            get {
                return this.GetStringAttribute("F_SPONSOR_FID");
            }
            set {
                this.SetStringAttribute("F_SPONSOR_FID", value);
            }
        }
        /// <summary>
        /// 启动人全名称
        /// </summary>
        public string SponsorFullName {
            get {
                return this.GetStringAttribute("F_SPONSOR_FNAME");
            }
            set {
                this.SetStringAttribute("F_SPONSOR_FNAME", value);
            }
        }
        /// <summary>
        /// 启动人姓名
        /// </summary>
        public string SponsorName {
            get {
                return this.GetStringAttribute("F_SPONSOR_NAME");
            }
            set {
                this.SetStringAttribute("F_SPONSOR_NAME", value);
            }
        }
        /// <summary>
        /// 启动人登录ID
        /// </summary>
        public string SponsorID {
            get {
                string id = this.GetStringAttribute("F_SPONSOR_ID");
                // Strips every ".T" in the stored ID. The raw attribute keeps the marker that
                // CreatorIsTemp writes, so stored "u01.T" reads back as "u01".
                if (string.IsNullOrEmpty(id)) return id;
                id = id.Replace(".T", "");
                return id;
            }
            set {
                this.SetStringAttribute("F_SPONSOR_ID", value);
            }
        }
        /// <summary>
        /// 启动人部门名称
        /// </summary>
        public string SponsorDptName {
            get {
                return this.GetStringAttribute("F_SPONSOR_DPTNAME");
            }
            set {
                this.SetStringAttribute("F_SPONSOR_DPTNAME", value);
            }
        }
        public bool CreatorIsTemp {
            get {
                // Reads the raw attribute, because the CreatorID getter removes ".T" and would
                // hide the marker.
                string id = this.GetStringAttribute("F_CREATOR_ID");
                if (string.IsNullOrEmpty(id)) return false;
                return (id.IndexOf(".T") >= 0);
            }
            set {
                // Adds or removes the ".T" marker on the raw creator ID and then on the raw
                // sponsor ID. Each half is skipped when its ID is empty, and adding is skipped
                // when the marker is already there.
                string id = this.GetStringAttribute("F_CREATOR_ID");
                if (string.IsNullOrEmpty(id)) return;
                if (value)
                {
                    if (id.IndexOf(".T") < 0)
                    {
                        this.CreatorID = id + ".T";
                    }
                }
                else {
                    this.CreatorID = id.Replace(".T", "");
                }
                // The sponsor half runs even when the creator ID was empty, because that case
                // returns early; in effect an empty creator ID also skips the sponsor.
                id = this.GetStringAttribute("F_SPONSOR_ID");
                if (string.IsNullOrEmpty(id)) return;
                if (value)
                {
                    if (id.IndexOf(".T") < 0)
                    {
                        this.SponsorID = id + ".T";
                    }
                }
                else
                {
                    this.SponsorID = id.Replace(".T", "");
                } 
            }
        }
        /// <summary>
        /// 创建人全ID
        /// </summary>
        public string CreatorFullID {
            get {
                return this.GetStringAttribute("F_CREATOR_FID");
            }
            set {
                this.SetStringAttribute("F_CREATOR_FID", value);
            }
        }
        /// <summary>
        /// 创建人全名称
        /// </summary>
        public string CreatorFullName {
            get {
                return this.GetStringAttribute("F_CREATOR_FNAME");
            }
            set {
                this.SetStringAttribute("F_CREATOR_FNAME", value);
            }
        }
        /// <summary>
        /// 创建人姓名
        /// </summary>
        public string CreatorName {
            get {
                return this.GetStringAttribute("F_CREATOR_NAME");
            }
            set {
                this.SetStringAttribute("F_CREATOR_NAME", value);
            }
        }
        /// <summary>
        /// 创建人登录ID
        /// </summary>
        public string CreatorID {
            get {
                string id = this.GetStringAttribute("F_CREATOR_ID");
                if (string.IsNullOrEmpty(id)) return id;
                id = id.Replace(".T", "");
                return id;
            }
            set {
                this.SetStringAttribute("F_CREATOR_ID", value);
            }
        }
        /// <summary>
        /// 创建人部门名称
        /// </summary>
        public string CreatorDptName {
            get {
                return this.GetStringAttribute("F_CREATOR_DPTNAME");
            }
            set {
                this.SetStringAttribute("F_CREATOR_DPTNAME", value);
            }
        }

        public void CheckExecutor() {
            // Throws TASK_EXECUTOR_MUST, with the task name, only when there is neither an
            // executor ID nor any child; a task with children passes.
            if (string.IsNullOrEmpty(this.ExecutorFullID) && this.Children.Count == 0)
                throw new VALRELIOTaskException(TaskErrorCode.TASK_EXECUTOR_MUST, this.Name);
        }
        /// <summary>
        /// 执行人变化了
        /// </summary>
        public bool ExecutorChanged
        {
            get
            {
                // DoGetNewRunning reads this, so a running task whose executor full ID was
                // reassigned counts as newly running after Reset.
                return this.ChangedAttributes.ContainsKey("F_EXECUTOR_FID");
            }
        }
        /// <summary>
        /// 执行人全ID
        /// </summary>
        public string ExecutorFullID
        {
            get
            {
                return this.GetStringAttribute("F_EXECUTOR_FID");
            }
            set
            {
                this.SetStringAttribute("F_EXECUTOR_FID", value);
            }
        }
        /// <summary>
        /// 执行人全名称
        /// </summary>
        public string ExecutorFullName
        {
            get
            {
                return this.GetStringAttribute("F_EXECUTOR_FNAME");
            }
            set
            {
                this.SetStringAttribute("F_EXECUTOR_FNAME", value);
            }
        }
        /// <summary>
        /// 执行人姓名
        /// </summary>
        public string ExecutorName
        {
            get
            {
                return this.GetStringAttribute("F_EXECUTOR_NAME");
            }
            set
            {
                // Every write to the executor name also overwrites CExecutorName with the same
                // value; later calls such as DoRefreshCExecutorName and SetTerminator make the two
                // differ. Both writes pass 120 as the length argument.
                this.SetStringAttribute3("F_EXECUTOR_NAME", value, 120);
                this.SetStringAttribute3("F_CEXECUTOR_NAME", value, 120);
            }
        }
        /// <summary>
        /// 执行人登录ID
        /// </summary>
        public string ExecutorID
        {
            get
            {
                return this.GetStringAttribute("F_EXECUTOR_ID");
            }
            set
            {
                this.SetStringAttribute2("F_EXECUTOR_ID", value, 250);
            }
        }
        /// <summary>
        /// 执行人部门名称
        /// </summary>
        public string ExecutorDptName
        {
            get
            {
                return this.GetStringAttribute("F_EXECUTOR_DPTNAME");
            }
            set
            {
                this.SetStringAttribute("F_EXECUTOR_DPTNAME", value);
            }
        }
        public void ClearExecutor()
        {
            // Clears four fields but leaves ExecutorID, and unlike SetExecutor(null) it does not
            // update the parents' name lists.
            this.ExecutorFullID = null;
            this.ExecutorFullName = null;
            this.ExecutorDptName = null;
            this.ExecutorName = null;
        }
        public bool ExecutorIsPerson
        {
            get
            {
                // Tests whether the full ID contains ".S". Parallel uses this to tell a single
                // person from a group of people.
                if (string.IsNullOrEmpty(this.ExecutorFullID)) return false;
                return (this.ExecutorFullID.IndexOf(".S") >= 0);
            }
        }
        /// <summary>
        /// 参与者名字，防止属性变化时，参与者被重置
        /// </summary>
        public string CExecutorName
        {
            get
            {
                return this.GetStringAttribute("F_CEXECUTOR_NAME");
            }
            set
            {
                this.SetStringAttribute3("F_CEXECUTOR_NAME", value, 120);
            }
        }

        /// <summary>
        /// 抄送人
        /// </summary>
        public string CCName { 
            get
            {
                return this.GetStringAttribute("F_CC_NAME");
            }
            set
            {
                this.SetStringAttribute3("F_CC_NAME", value, 120);
            }
        }
        /// <summary>
        /// 审核人全ID
        /// </summary>
        public string TerminatorFullID
        {
            get
            {
                return this.GetStringAttribute("F_TERMINATOR_FID");
            }
            set
            {
                this.SetStringAttribute("F_TERMINATOR_FID", value);
            }
        }
        /// <summary>
        /// 审核人全名称
        /// </summary>
        public string TerminatorFullName
        {
            get
            {
                return this.GetStringAttribute("F_TERMINATOR_FNAME");
            }
            set
            {
                this.SetStringAttribute("F_TERMINATOR_FNAME", value);
            }
        }
        /// <summary>
        /// 审核人姓名
        /// </summary>
        public string TerminatorName
        {
            get
            {
                return this.GetStringAttribute("F_TERMINATOR_NAME");
            }
            set
            {
                this.SetStringAttribute3("F_TERMINATOR_NAME", value, 120);
            }
        }
        public bool TerminatorIsTemp {
            get {
                // Same ".T" marker test as CreatorIsTemp, applied to the terminator ID. Complete's
                // default delegate sets this on every task it touches except the one being
                // completed.
                string id = this.GetStringAttribute("F_TERMINATOR_ID");
                if (string.IsNullOrEmpty(id)) return false;
                return (id.IndexOf(".T") >= 0);
            }
            set {
                // The TerminatorID getter returns the raw value, marker included, unlike SponsorID
                // and CreatorID.
                string id = this.GetStringAttribute("F_TERMINATOR_ID");
                if (string.IsNullOrEmpty(id)) return;
                if (value)
                {
                    if (id.IndexOf(".T") < 0)
                    {
                        this.TerminatorID = id + ".T";
                    }
                }
                else
                {
                    this.TerminatorID = id.Replace(".T", "");
                }
            }
        }
        /// <summary>
        /// 审核人登录ID
        /// </summary>
        public string TerminatorID
        {
            get
            {
                return this.GetStringAttribute("F_TERMINATOR_ID");
            }
            set
            {
                this.SetStringAttribute2("F_TERMINATOR_ID", value, 250);
            }
        }
        /// <summary>
        /// 审核人部门名称
        /// </summary>
        public string TerminatorDptName
        {
            get
            {
                return this.GetStringAttribute("F_TERMINATOR_DPTNAME");
            }
            set
            {
                this.SetStringAttribute("F_TERMINATOR_DPTNAME", value);
            }
        }
        public void ClearTerminator()
        {
            // Leaves TerminatorID untouched; SetTerminator(null) clears all five fields.
            this.TerminatorFullID = null;
            this.TerminatorFullName = null;
            this.TerminatorDptName = null;
            this.TerminatorName = null;
        }
        /// <summary>
        /// 平台ID
        /// </summary>
        public string PlatformID {
            get {
                return this.GetStringAttribute("F_PLATFORM_ID");
            }
            set {
                this.SetStringAttribute("F_PLATFORM_ID", value);
            }
        }
        /// <summary>
        /// 平台名称
        /// </summary>
        public string PlatformName {
            get {
                return this.GetStringAttribute("F_PLATFORM_NAME");
            }
            set {
                this.SetStringAttribute("F_PLATFORM_NAME", value);
            }
        }

        public string ModuleFCode{
            get
            {
                return this.GetStringAttribute("F_MODULE_FCODE");
            }
            set
            {
                this.SetStringAttribute("F_MODULE_FCODE", value);
            }
        }
        public string ModuleFName
        {
            get
            {
                return this.GetStringAttribute("F_MODULE_FNAME");
            }
            set
            {
                this.SetStringAttribute("F_MODULE_FNAME", value);
            }
        }
        /// <summary>
        /// 锁的拥有者
        /// </summary>
        public string Lock
        {
            get
            {
                return this.GetStringAttribute("F_LOCK");
            }
            set
            {
                this.SetStringAttribute("F_LOCK", value);
            }
        }

        /// <summary>
        /// 整个活动的承担者
        /// </summary>
        public Task GetOwnerTask()
        {
            // An Executor-kind task is a per-participant subtask. The owner is the first ancestor
            // that is not Executor-kind. For example, with Task T over E1 over E2, both
            // Executor-kind, calling on E2 returns T.
            if (this.Kind == TaskKind.Executor)
            {
                Task parent = this.Parent;
                // An Executor-kind task must have a non-Executor ancestor; otherwise parent
                // becomes null and reading Kind throws.
                while (parent.Kind == TaskKind.Executor)
                {
                    parent = parent.Parent;
                }
                return parent;
            }
            else return this;
        }
        public Task GetOwnerTask2() {
            // Keeps climbing while the owner's parent is Executor or Task kind, and returns the
            // first owner whose parent is another kind, such as Flow, or has no parent.
            Task owner = this.GetOwnerTask();
            if (owner.Parent == null) return owner;
            if (owner.Parent.Kind == TaskKind.Executor || owner.Parent.Kind== TaskKind.Task) 
                return owner.Parent.GetOwnerTask2();
            return owner;
        }
        /// <summary>
        /// 从现在的节点向往找先前的节点中的任务
        /// </summary>
        /// <returns></returns>
        private Task DoGetProphetTaskInPrev() {
            // Only the match test; MatchPrevTasks does the walk and records the hits.
            MatchTaskDelegate dgt = delegate(Task task) {
                if (task.Prophets.Count > 0) return true;
                return false;
            };
            List<Task> tasks = new List<Task>();
            this.MatchPrevTasks(tasks, dgt, true, false);
            if (tasks.Count == 0) return null;
            return tasks[0];
        }
        /// <summary>
        /// 从现在的节点向父节点中的任务
        /// </summary>
        /// <returns></returns>
        private Task DoGetProphetTaskInParent()
        {
            // Starts at this task, so a task with its own prophets returns itself; returns null if
            // no ancestor has any.
            Task task = this;
            while (true) {
                if (task.Prophets.Count > 0) return task;
                task = task.Parent;
                if (task == null) return task;
            }
        }
        public Task GetProphetTask() {
            // Predecessors are searched before this task and its ancestors, so a prophet holder
            // earlier in the chain wins over one above.
            Task task = this.DoGetProphetTaskInPrev();
            if (task == null) task = this.DoGetProphetTaskInParent();
            return task;
        }
        /// <summary>
        /// 获取真实的任务
        /// </summary>
        public Task GetRealTask()
        {
            // Goes up one level only: an Executor task under another Executor task resolves to
            // that parent, and every other task resolves to itself.
            if (this.Kind == TaskKind.Executor)
            {
                if (this.Parent.Kind == TaskKind.Executor) return this.Parent;
                return this;
            }
            else return this;
        }
        public Task GetFlowTask()
        {
            Task task = this;
            while (true)
            {
                // Does not test this task itself: the result is the nearest Flow-kind ancestor, or
                // the top of the parent chain when there is none.
                if (task.Parent == null) return task;
                if (task.Parent.Kind == TaskKind.Flow)
                {
                    return task.Parent;
                }
                else
                {
                    task = task.Parent;
                }
            }
        }
        public Task GetFlowTask2()
        {
            // When the result is not a Flow task but has predecessors, it moves to the start of
            // that prev graph; GetRootTask throws if it finds none.
            Task task = this.GetFlowTask();
            if (task.Kind == TaskKind.Flow) return task;
            if (task.Prevs.Count == 0) return task;
            return task.GetRootTask(false);
        }
        public Task GetRootFlowTask() {
            Task task = this.GetFlowTask();
            // Moves in flow-sized steps, but it only stops at a task with no parent, so the result
            // is always the top of the parent chain.
            while (true)
            {
                if (task.Parent == null) return task;
                else
                {
                    task = task.Parent.GetFlowTask();
                }
            }
        }
        public Task GetParent()
        {
            return this.Parent;
        }
        /// <summary>
        /// 取得根父任务，可能是业务主控任务
        /// </summary>
        /// <returns></returns>
        public Task GetRootParent() {

            Task curr = this;
            while (curr.Parent != null) {
                curr = curr.Parent;
            }
            return curr;
        }

        public Task TryGetRootTask(bool parent = false)
        {
            MatchTaskDelegate dgt = delegate(Task task)
            {
                // Checks predecessors only, so a task with no predecessors of its own gets null
                // here rather than itself.
                return task._prevs.Count == 0;
            };
            List<Task> prevs = new List<Task>();
            this.MatchPrevTasks(prevs, dgt, true, false);

            // Several roots are possible when paths join; only the first one reached by the
            // depth-first walk is used.
            if (prevs.Count == 0) return null;

            Task one = prevs[0];

            // When parent is true, it moves up two parent levels at a time and searches again from
            // the grandparent's prev graph, stopping at a root whose parent is the top of the
            // chain.
            if (parent)
            {
                while (one.Parent != null) {
                    if (one.Parent.Parent == null) return one;
                    one = one.Parent.Parent.TryGetRootTask(false);
                }
            }
            return one;
        }

        public Task GetRootTask(bool parent = false)
        {
            Task task = this.TryGetRootTask(parent);
            // Same as TryGetRootTask, but it throws NOT_FOUND_ROOT_TASK with this task's ID
            // instead of returning null.
            if (task == null) throw new VALRELIOTaskException(TaskErrorCode.NOT_FOUND_ROOT_TASK, this.ID);
            return task;
        }
        /// <summary>
        /// 取得最上层前置中的用者任务 
        /// <param name="include">是否包含自己</param>
        /// </summary>
        /// <returns></returns>
        public Task GetRootUserTask(bool include = false)
        {
            Task task = this.TryGetRootTask(false);
            if (task == null) throw new VALRELIOTaskException(TaskErrorCode.NOT_FOUND_ROOT_USER_TASK, this.ID);
            return task;
        }
        /// <summary>
        /// 取得所有改变的流程任务
        /// </summary>
        /// <param name="tasks"></param>
        /// <returns></returns>
        public void GetAllChangedTasks(List<Task> tasks) {
            // Starts from the top ancestor: the root if it needs saving, then every descendant
            // that needs saving, then the root's successors that need saving. MatchNextTasks skips
            // tasks already in the list, so a successor already added as a descendant is not added
            // again.
            Task root = this.GetRootParent();
            if (root.NeedSave) tasks.Add(root);
            root.GetChangedChildren(tasks);
            root.GetChangedNextTasks(tasks);
        }
        public bool NeedSave {
            get {
                // Changed includes token and prophet changes, as DoGetChanged shows.
                return this.IsNew || this.Changed;
            }
        }
        /// <summary>
        /// 激活状态
        /// </summary>
        public bool Active
        {
            get
            {
                // These five statuses count as active; Finished, Canceled, Backed, Transed,
                // Recovered and Aborted do not. Paused, Waiting, Waited and Locked still count as
                // active, which affects every cascade below.
                return (this.Status == TaskStatus.Paused ||
                        this.Status == TaskStatus.Running ||
                        this.Status == TaskStatus.Waiting ||
                        this.Status == TaskStatus.Locked||
                        this.Status == TaskStatus.Waited
                        );
            }
        }
        public void CheckActive()
        {
            if (this.Active) return;
            throw new VALRELIOTaskException(TaskErrorCode.TASK_IN_ACTIVE,this.ID);
        }
        public bool ChildrenInActive
        {
            get
            {
                // Returns true when there are no children. Children without a ParentID are counted
                // here too.
                if (this.Children.Count == 0) return true;
                for (int i = 0; i < this.Children.Count; i++)
                {
                    if (this.Children[i].Active) return false;
                }
                return true;
            }
        }
        private void DoRefreshParentResult()
        {
            // Copies the result up through real ancestors only, stopping at the first task reached
            // without a ParentID.
            if (this.Parent == null) return;
            if (string.IsNullOrEmpty(this.ParentID)) return;
            this.Parent.Result = this.Result;
            this.Parent.DoRefreshParentResult();
        }
        /// <summary>
        /// 审核/审批结果
        /// </summary>
        public string Result
        {
            get
            {
                return this.GetStringAttribute("F_RESULT");
            }
            set
            {
                this.SetStringAttribute2("F_RESULT", value, 16);
                // An empty value does not propagate, so clearing a child's result leaves its
                // ancestors' results in place. The write passes 16 as the length argument.
                if (string.IsNullOrEmpty(value)) return;
                this.DoRefreshParentResult();
            }
        }
        private void DoRefreshParentRemark()
        {
            if (this.Parent == null) return;
            if (string.IsNullOrEmpty(this.ParentID)) return;
            this.Parent.Remark = this.Remark;
            this.Parent.DoRefreshParentRemark();
        }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark
        {
            get
            {
                return this.GetStringAttribute("F_REMARK");
            }
            set
            {
                this.SetStringAttribute("F_REMARK", value);
                if (string.IsNullOrEmpty(value)) return;
                this.DoRefreshParentRemark();
            }
        }
        /// <summary>
        /// 是否有执行人
        /// </summary>
        public bool HaveExecutor
        {
            get
            {
                // Children stand in for a missing executor, which matches CheckExecutor.
                if (string.IsNullOrEmpty(this.ExecutorFullID))
                    return this.Children.Count > 0;
                return true;
            }
        }
        /// <summary>
        /// 是否为用户任务
        /// </summary>
        public bool UserTask {
            get {
                if (String.IsNullOrEmpty(this.ExecutorFullID))
                {
                    // With no executor of its own, it counts as a user task if any direct child
                    // has an executor; GetExecutorTasks searches only direct children by default.
                    List<Task> tasks = new List<Task>();
                    this.GetExecutorTasks(tasks);
                    return tasks.Count > 0;
                }
                return true;
            }
        }
        /// <summary>
        /// 取得启动人
        /// </summary>
        /// <returns></returns>
        public TaskExecutor GetSponsor() {
            return new TaskExecutor { ID = this.SponsorFullID, Name = this.SponsorFullName };
        }
        public void SetSponsor(TaskExecutor sponsor) {

            this.SponsorFullID = sponsor.ID;
            this.SponsorFullName = sponsor.Name;

            string user, dept;
            // The user and department names come from TaskOrgUtils. The login ID is the part
            // StringUtils.GetFileName takes from the full ID using '/'. The sponsor argument must
            // not be null.
            TaskOrgUtils.GetUserAndDeptName(sponsor.ID, sponsor.Name, out user, out dept);
            this.SponsorDptName = dept;
            this.SponsorName = user;
            this.SponsorID = StringUtils.GetFileName(sponsor.ID, '/');
        }

        public TaskExecutor GetCreator() {
            return new TaskExecutor { ID = this.CreatorFullID, Name = this.CreatorFullName };
        }


        public void SetCreator(TaskExecutor creator) {

            // A null creator and a creator with an empty ID both clear the five creator fields;
            // the sponsor is kept.
            if (creator == null) {
                this.CreatorFullID = null;
                this.CreatorFullName = null;
                this.CreatorName = null;
                this.CreatorID = null;
                this.CreatorDptName = null;
                return;
            }
            if (String.IsNullOrEmpty(creator.ID)) {
                this.CreatorFullID = null;
                this.CreatorFullName = null;
                this.CreatorName = null;
                this.CreatorID = null;
                this.CreatorDptName = null;
                return;
            }

            this.CreatorFullID = creator.ID;
            this.CreatorFullName = creator.Name;
            string user, dept;
            TaskOrgUtils.GetUserAndDeptName(creator.ID, creator.Name, out user, out dept);
            this.CreatorDptName = dept;
            this.CreatorName = user;
            this.CreatorID = StringUtils.GetFileName(creator.ID, '/');

            // The first creator set on a task with no sponsor also becomes its sponsor.
            if (String.IsNullOrEmpty(this.SponsorFullID)) this.SetSponsor(creator);
        }

        public TaskExecutor GetExecutor()
        {
            // Unlike GetSponsor and GetCreator, this also carries the IsController flag.
            return new TaskExecutor
            {
                ID = this.ExecutorFullID,
                Name = this.ExecutorFullName,
                Controller=this.IsController
            };
        }
        /// <summary>
        /// 取得包括自己在内的所有人
        /// </summary>
        /// <param name="tasks"></param>
        /// <param name="dgt"></param>
        public void GetExecutorTasks2(List<Task> tasks, MatchTaskDelegate dgt = null) {

            // The default predicate accepts this task if it has any executor, but accepts
            // descendants only if they are Executor-kind with an executor.
            MatchTaskDelegate defaultDgt = delegate(Task task) {

                if (task == this) return !String.IsNullOrEmpty(task.ExecutorFullID);

                return task.Kind == TaskKind.Executor && !String.IsNullOrEmpty(task.ExecutorFullID);

            };

            // If this task matches, its children are not searched. Otherwise only direct children
            // are tested.
            if ((dgt == null ? defaultDgt : dgt).Invoke(this)) tasks.Add(this);
            else this.MatchChildren((dgt == null ? defaultDgt : dgt), tasks, false);

        }
        public void GetExecutorTasks3(List<Task> tasks, MatchTaskDelegate dgt = null)
        {

            // The default predicate inserts matches into the list itself and always returns false,
            // so MatchChildren never adds anything on its own. The list stays ordered by
            // string.Compare on ID, with duplicates skipped.
            MatchTaskDelegate defaultDgt = delegate (Task task)
            {
                bool matched;
                if (task == this) matched = !String.IsNullOrEmpty(task.ExecutorFullID);
                else matched = task.Kind == TaskKind.Executor && !String.IsNullOrEmpty(task.ExecutorFullID);

                if (!matched) return false;
                if (tasks.Count == 0)
                {
                    tasks.Add(task);
                    return false;
                }
                if (tasks.Contains(task)) return false;
                for (int i = 0; i < tasks.Count; i++)
                {
                    // The order is by string, not by number. For example, inserting IDs 3, 12 and
                    // 7 gives [3], then [12, 3] because "12" sorts before "3", then [12, 3, 7].
                    if (string.Compare(task.ID, tasks[i].ID) <= 0)
                    {
                        tasks.Insert(i, task);
                        return false;
                    }
                }
                tasks.Add(task);
                return false;
            };

            // With the default predicate this never adds this task directly; when it matches, the
            // predicate has already inserted it in sorted position.
            if ((dgt == null ? defaultDgt : dgt).Invoke(this)) tasks.Add(this);
            else
            {
                // If this task was inserted, its children are not searched, which mirrors
                // GetExecutorTasks2.
                if (tasks.Contains(this)) return;
                this.MatchChildren((dgt == null ? defaultDgt : dgt), tasks, false);
            }

        }
        public void GetExecutorTasks4(List<TaskExecutor> tes, MatchTaskDelegate dgt = null) {
            // In preempt mode the single person who completed the task, the terminator, stands for
            // all executors.
            if (this.ExecutionModeInPreempt) tes.Add(this.GetTerminator());
            else this.GetExecutorTasks5(tes, dgt);
        }
        public void GetExecutorTasks5(List<TaskExecutor> tes, MatchTaskDelegate dgt = null)
        {
            List<Task> tasks = new List<Task>();
            this.GetExecutorTasks3(tasks, null);
            List<TaskExecutor> list = new List<TaskExecutor>();

            for (int i = 0; i < tasks.Count; i++) list.Add(tasks[i].GetExecutor());

            tes.AddRange(list);

            // Deduplicates the whole output list, including entries the caller put there before
            // this call.
            TaskOrgUtils.DistinctExecutorsByID2(tes);
        }


        public Task TryGetChildByID(string id)
        {
            // The search covers all descendants to any depth but not this task, and returns the
            // first match in depth-first pre-order.
            MatchTaskDelegate dgt = delegate(Task task)
            {
                return task.ID.Equals(id);
            };
            List<Task> tasks = new List<Task>();
            this.MatchChildren(dgt, tasks, true);
            if (tasks.Count == 0) return null;
            return tasks[0];
        }
        public Task GetChildByID(string id) {

            Task task = this.TryGetChildByID(id);

            // Throws with this task's ID and the ID searched for.
            if (task == null) throw new VALRELIOTaskException("000007$NOT_FOUND_PREV_TASK", this.ID, id);

            return task;
        }

        public void GetNewRunningTasks(List<Task> tasks, MatchTaskDelegate dgt = null)
        {

            // The default predicate matches running tasks that are new, had their status changed
            // or had their executor changed.
            MatchTaskDelegate defaultDgt = delegate(Task task)
            {

                return task.DoGetNewRunning2();

            };

            // If this task matches, descendants are skipped; otherwise the search covers every
            // descendant.
            if ((dgt == null ? defaultDgt : dgt).Invoke(this)) tasks.Add(this);
            else this.MatchChildren((dgt == null ? defaultDgt : dgt), tasks, true);

        }
        /// <summary>
        /// 取得有执行人的任务，一般包括：子による任务以及通常的任务，当含有子任务，任务本身的执行人为空（非用户任务）
        /// </summary>
        /// <param name="tasks"></param>
        /// <param name="dgt"></param>
        public void GetExecutorTasks(List<Task> tasks, MatchTaskDelegate dgt = null, bool selfOnly = false, bool include = false)
        {

            // The default predicate matches any task with an executor full ID, whatever its kind.
            MatchTaskDelegate defaultDgt = delegate(Task task){

                return !String.IsNullOrEmpty(task.ExecutorFullID);

            };

            // Unlike GetExecutorTasks2, children are still searched after this task matches unless
            // selfOnly is set. With selfOnly and no match here, children are searched anyway.
            if ((dgt == null ? defaultDgt:dgt).Invoke(this))
            {
                tasks.Add(this);
                if (selfOnly) return;
            }

            // include decides whether the search goes below direct children.
            this.MatchChildren((dgt == null ? defaultDgt:dgt), tasks, include);
        }
        public Task TryGetExecutorTask2(string id)
        {
            MatchTaskDelegate dgt = delegate(Task task)
            {
                if (String.IsNullOrEmpty(task.ExecutorFullID)) return false;
                // Matching is by substring, so any full ID that contains the given text matches;
                // for example, u1 also matches a full ID ending in u12.
                return task.ExecutorFullID.IndexOf(id)>=0;
            };
            if (dgt.Invoke(this)) return this;

            List<Task> tasks = new List<Task>();
            this.MatchChildren(dgt, tasks, false);
            if (tasks.Count == 0) return null;
            return tasks[0];
        }
        /// <summary>
        /// 取得当前节点或者下级节点中，指定参与者的任务
        /// </summary>
        /// <param name="te"></param>
        /// <returns></returns>
        public Task TryGetExecutorTask(TaskExecutor te)
        {
            MatchTaskDelegate dgt = delegate(Task task)
            {
                // Exact equality on the full ID. The argument and its ID must not be null. Only
                // this task and its direct children are tested.
                return te.ID.Equals(task.ExecutorFullID);
            };
            if (dgt.Invoke(this)) return this;

            List<Task> tasks = new List<Task>();
            this.MatchChildren(dgt, tasks, false);
            if (tasks.Count == 0) return null;
            return tasks[0];
        }
        /// <summary>
        /// 取得当前节点或者下级节点中，指定参与者的任务，并且任务是激活的
        /// </summary>
        /// <param name="te"></param>
        /// <returns></returns>
        public Task TryGetActiveExecutorTask(TaskExecutor te)
        {
            MatchTaskDelegate dgt = delegate(Task task)
            {
                // Same as TryGetExecutorTask, but a match must also be active.
                return task.Active && te.ID.Equals(task.ExecutorFullID);
            };
            if (dgt.Invoke(this)) return this;

            List<Task> tasks = new List<Task>();
            this.MatchChildren(dgt, tasks, false);
            if (tasks.Count == 0) return null;
            return tasks[0];
        }
        public List<Task> TryGetActiveExecutorTasks(TaskExecutor te)
        {
            MatchTaskDelegate dgt = delegate(Task task)
            {
                // Collects every match rather than the first, including this task and descendants
                // at any depth.
                return task.Active && te.ID.Equals(task.ExecutorFullID);
            };
            List<Task> tasks = new List<Task>();
            if (dgt.Invoke(this)) tasks.Add(this);
            this.MatchChildren(dgt, tasks, true);
            return tasks;
        }
        public List<Task> TryGetActiveExecutorTasks2(TaskExecutor te)
        {
            MatchTaskDelegate dgt = delegate(Task task)
            {
                // Matches active tasks whose executor full ID marks a single person, across this
                // task and all descendants.
                return task.Active && task.ExecutorIsPerson;
            };
            List<Task> tasks = new List<Task>();
            if (dgt.Invoke(this)) tasks.Add(this);
            this.MatchChildren(dgt, tasks, true);
            return tasks;
        }
        /// <summary>
        /// 取得参与者
        /// </summary>
        /// <param name="executors"></param>
        /// <param name="dgt"></param>
        public void GetExecutors(List<TaskExecutor> executors, MatchTaskDelegate dgt = null,bool selfOnly = false, bool include = false)
        {

            // The task list is filled first and then each task is turned into a TaskExecutor, so
            // the order follows GetExecutorTasks.
            List<Task> tasks = new List<Task>();

            this.GetExecutorTasks(tasks, dgt, selfOnly, include);

            for (int i = 0; i < tasks.Count; i++)
                executors.Add(tasks[i].GetExecutor());
        }
        public void GetExecutors2(List<TaskExecutor> executors, params TaskStatus[] nots) {
            // Matches tasks with an executor whose status is not in the excluded list. The search
            // covers this task and its direct children.
            MatchTaskDelegate dgt = delegate(Task task) {
                if (!String.IsNullOrEmpty(task.ExecutorFullID))
                {
                    if (nots.Contains(task.Status)) return false;
                    return true;
                }
                return false;
            };
            this.GetExecutors(executors, dgt);
        }
        public void GetExecutors(List<TaskExecutor> executors, params TaskStatus[] ins)
        {
            // Keeps only tasks whose status is in the given set. Because the delegate is passed
            // explicitly, the call resolves to the delegate overload.
            MatchTaskDelegate dgt = delegate(Task task)
            {
                if (!String.IsNullOrEmpty(task.ExecutorFullID))
                {
                    return ins.Contains(task.Status);
                }
                return false;
            };
            this.GetExecutors(executors, dgt);
        }
        public void GetActiveExecutors(List<TaskExecutor> executors)
        {
            MatchTaskDelegate dgt = delegate(Task task)
            {
                if (!String.IsNullOrEmpty(task.ExecutorFullID))
                    return task.Active;
                return false;
            };
            this.GetExecutors(executors, dgt);
        }
        public void GetActiveExecutors2(List<TaskExecutor> executors)
        {
            MatchTaskDelegate dgt = delegate(Task task)
            {
                if (!String.IsNullOrEmpty(task.ExecutorFullID))
                    return task.Active;
                return false;
            };
            // selfOnly: if this task is active with an executor, only this task is returned;
            // otherwise direct children are checked.
            this.GetExecutors(executors, dgt, true);
        }
        public void GetActiveExecutors3(List<TaskExecutor> executors)
        {
            MatchTaskDelegate dgt = delegate(Task task)
            {
                // Only Running counts here, so Paused, Waiting, Waited and Locked tasks are left
                // out.
                if (!String.IsNullOrEmpty(task.ExecutorFullID))
                    return task.Status == TaskStatus.Running;
                return false;
            };
            this.GetExecutors(executors, dgt);
        }
        private void DoRefreshParentCCName2(Task parent, string value, bool add)
        {
            // When the parent's CC list is empty, an add simply copies the value in and a removal
            // does nothing.
            if (String.IsNullOrEmpty(parent.CCName))
            {
                if (add) parent.CCName = value;
            }
            else {
                // The value may list several names separated by ';'. Each name is added when it is
                // not already a substring of the list, or removed as ";name", then "name;", then
                // the bare name. For example, removing B from A;B;C gives A;C.
                string[] names = value.Split(new char[] { ';' });
                for (int i = 0; i < names.Length; i++)
                {
                    if (add)
                    {
                        if (parent.CCName.Contains(names[i])) continue;
                        parent.CCName = string.Format("{0};{1}", parent.CCName, names[i]);
                        if (parent.CCName.Contains(names[i])) continue;
                        parent.CCName = string.Format("{0};{1}", parent.CCName, names[i]);
                    }
                    else {
                        // The three Replace calls remove the name whether it sits at the end, at
                        // the start or alone.
                        parent.CCName = parent.CCName.Replace(";" + names[i], "");
                        parent.CCName = parent.CCName.Replace(names[i] + ";", "");
                        parent.CCName = parent.CCName.Replace(names[i], "");
                    }
                }
            }
        }
        private void DoRefreshParentCCName() {
            if (this.Parent == null) return;

            // A non-empty CC name is merged into the parent's list. When it is empty, the earlier
            // value from GetOldStringAttribute is removed from the parent instead.
            string value = this.CCName;

            if (String.IsNullOrEmpty(value))
            {
                value = this.GetOldStringAttribute("F_CC_NAME");
                if (String.IsNullOrEmpty(value)) return;
                DoRefreshParentCCName2(this.Parent, value, false);
            }
            else {
                DoRefreshParentCCName2(this.Parent, value, true);
            }
        }

        private void DoRefreshParentExecutorName2(Task parent, string value, bool add)
        {
            // Same merge rules as the CC list, applied to the parent's ExecutorName.
            if (string.IsNullOrEmpty(parent.ExecutorName))
            {
                if (add) parent.ExecutorName = value;
            }
            else
            {
                string[] names = value.Split(new char[] { ';' });
                for (int i = 0; i < names.Length; i++)
                {
                    if (add)
                    {
                        // A name is already present when it equals the whole list or appears with
                        // a ';' on one side, so a name that is only part of a longer name is still
                        // added.
                        if (parent.ExecutorName.Equals(names[i])) continue;
                        if (parent.ExecutorName.Contains(names[i] + ';')) continue;
                        if (parent.ExecutorName.Contains(';' + names[i])) continue;
                        parent.ExecutorName = string.Format("{0};{1}", parent.ExecutorName, names[i]);
                        if (parent.CExecutorName.Contains(names[i])) continue;
                        parent.CExecutorName = string.Format("{0};{1}", parent.CExecutorName, names[i]);
                    }
                    else
                    {
                        parent.ExecutorName = parent.ExecutorName.Replace(";" + names[i], "");
                        parent.ExecutorName = parent.ExecutorName.Replace(names[i] + ";", "");
                        parent.ExecutorName = parent.ExecutorName.Replace(names[i], "");
                    }
                }
            }
            // Climbs to the parent's parent without checking ParentID, so the name reaches every
            // ancestor. For example, adding C;B to A;B gives A;B;C, because B is already present
            // as ;B.
            if (parent.Parent == null) return;
            parent.DoRefreshParentExecutorName2(parent.Parent, value, add);
        }

        private void DoRefreshParentExecutorName3(string value, bool add)
        {
            // A child without a ParentID sends its names to the parent's CC list. A real child of
            // a parent with no executor of its own adds to the parent's executor names. When the
            // parent has its own executor, nothing changes.
            if (string.IsNullOrEmpty(this.ParentID)) this.DoRefreshParentCCName2(this.Parent, value, add);
            else if (string.IsNullOrEmpty(this.Parent.ExecutorFullID)) this.DoRefreshParentExecutorName2(this.Parent, value, add);
            else { 
                //父任务就是一个执行人
            }
        }

        private void DoRefreshParentExecutorName()
        {
            if (this.Parent == null) return;

            // Adds the current name, or, when it was cleared, removes the earlier value from
            // GetOldStringAttribute.
            string value = this.ExecutorName;
            if (string.IsNullOrEmpty(value))
            {
                value= this.GetOldStringAttribute("F_EXECUTOR_NAME");
                if (string.IsNullOrEmpty(value)) return;
                DoRefreshParentExecutorName3(value, false);
            }
            else
            {
                DoRefreshParentExecutorName3(value, true);
            }
        }
        public void SetExecutor2(TaskExecutor executor) {
            // Clearing first takes the earlier name out of the ancestors' lists, and the second
            // call adds the new name, so the lists swap one name for another.
            SetExecutor(null);
            SetExecutor(executor);
        }
        public void SetExecutor(TaskExecutor executor)
        {
            // A null executor and an executor with an empty ID both clear all five fields.
            if (executor == null)
            {
                this.ExecutorFullID = null;
                this.ExecutorFullName = null;
                this.ExecutorName = null;
                this.ExecutorID = null;
                this.ExecutorDptName = null;
            }
            else if (string.IsNullOrEmpty(executor.ID))
            {
                this.ExecutorFullID = null;
                this.ExecutorFullName = null;
                this.ExecutorName = null;
                this.ExecutorID = null;
                this.ExecutorDptName = null;
            }
            else
            {
                // Setting ExecutorName also writes CExecutorName.
                this.ExecutorFullID = executor.ID;
                this.ExecutorFullName = executor.Name;

                string user, dept;
                TaskOrgUtils.GetUserAndDeptName(executor.ID, executor.Name, out user, out dept);
                this.ExecutorDptName = dept;
                this.ExecutorName = user;
                this.ExecutorID = StringUtils.GetFileName(executor.ID, '/');
            }
            // Runs in every branch, so both setting and clearing keep the ancestors' name lists in
            // step.
            this.DoRefreshParentExecutorName();
        }
        public TaskExecutor GetTerminator()
        {
            return new TaskExecutor
            {
                ID = this.TerminatorFullID,
                Name = this.TerminatorFullName
            };
        }


        public void GetTerminatorTasks(List<Task> tasks, MatchTaskDelegate dgt = null)
        {

            // The default predicate matches any task with a terminator full ID.
            MatchTaskDelegate defaultDgt = delegate(Task task)
            {
                return !string.IsNullOrEmpty(task.TerminatorFullID);
            };

            // Unlike GetExecutorTasks2, direct children are searched even when this task matches.
            if ((dgt == null ? defaultDgt : dgt).Invoke(this)) tasks.Add(this);

            this.MatchChildren((dgt == null ? defaultDgt : dgt), tasks, false);
        }
        /// <summary>
        /// 取得审批人
        /// </summary>
        /// <param name="executors"></param>
        /// <param name="dgt"></param>
        public void GetTerminators(List<TaskExecutor> executors, MatchTaskDelegate dgt = null)
        {
            List<Task> tasks = new List<Task>();
            this.GetTerminatorTasks(tasks, dgt);

            for (int i = 0; i < tasks.Count; i++)
                executors.Add(tasks[i].GetTerminator());
        }
        public void GetTerminators2(List<TaskExecutor> executors, params TaskStatus[] nots) {

            MatchTaskDelegate dgt = delegate(Task task) {
                if (!String.IsNullOrEmpty(task.TerminatorFullID))
                {
                    if (nots.Contains(task.Status)) return false;
                    return true;
                }
                return false;
            };
            this.GetTerminators(executors, dgt);
        }
        public void GetTerminators(List<TaskExecutor> executors, params TaskStatus[] ins)
        {
            MatchTaskDelegate dgt = delegate(Task task)
            {
                if (!String.IsNullOrEmpty(task.TerminatorFullID))
                {
                    return ins.Contains(task.Status);
                }
                return false;
            };
            this.GetTerminators(executors, dgt);
        }
        private void DoRefreshCExecutorName(string value)
        {
            // Removes each given name from CExecutorName with the same three Replace calls as
            // above; nothing happens if either string is empty. For example, removing A;C from
            // A;B;C leaves B.
            if (string.IsNullOrEmpty(this.CExecutorName) || string.IsNullOrEmpty(value)) return;
            if (value.Contains(";"))
            {
                string[] names = value.Split(new char[] { ';' });
                for (int i = 0; i < names.Length; i++)
                {
                    this.CExecutorName = this.CExecutorName.Replace(";" + names[i], "");
                    this.CExecutorName = this.CExecutorName.Replace(names[i] + ";", "");
                    this.CExecutorName = this.CExecutorName.Replace(names[i], "");
                }
            }
            else
            {
                this.CExecutorName = this.CExecutorName.Replace(";" + value, "");
                this.CExecutorName = this.CExecutorName.Replace(value + ";", "");
                this.CExecutorName = this.CExecutorName.Replace(value, "");
            }
        }
        private void DoRefreshParentTerminatorName()
        {
            // Only a real child with a terminator name propagates. Each level repeats the check on
            // its own ParentID.
            if (this.Parent == null) return;
            if (string.IsNullOrEmpty(this.ParentID)) return;
            if (string.IsNullOrEmpty(this.TerminatorName)) return;
            Task parent = this.Parent;
            // The first time, the parent takes the whole terminator name, and both the terminator
            // and executor names are removed from its pending participant list.
            if (string.IsNullOrEmpty(parent.TerminatorName))
            {
                parent.TerminatorName = this.TerminatorName;
                parent.DoRefreshCExecutorName(this.TerminatorName);
                parent.DoRefreshCExecutorName(this.ExecutorName);
            }
            else
            {
                // Afterwards each new name is appended and removed from the parent's
                // CExecutorName, so each name that finishes drops out of the pending list.
                string value = this.TerminatorName;
                string[] names = value.Split(new char[] { ';' });
                for (int i = 0; i < names.Length; i++)
                {
                    if (parent.TerminatorName.Contains(names[i])) continue;
                    if (parent.TerminatorName.Contains(names[i] + ';')) continue;
                    if (parent.TerminatorName.Contains(';' + names[i])) continue;
                    parent.TerminatorName = string.Format("{0};{1}", parent.TerminatorName, names[i]);
                    parent.DoRefreshCExecutorName(names[i]);
                }
            }
            // Recursion runs from the parent, so the merged names climb through every real
            // ancestor.
            parent.DoRefreshParentTerminatorName();
        }
        public void SetTerminator(TaskExecutor executor)
        {
            // Clearing resets all five fields; EndTime, CExecutorName and the ancestors' lists
            // stay as they were.
            if (executor == null)
            {
                this.TerminatorFullID = null;
                this.TerminatorFullName = null;
                this.TerminatorName = null;
                this.TerminatorID = null;
                this.TerminatorDptName = null;
            }
            else if (string.IsNullOrEmpty(executor.ID))
            {
                this.TerminatorFullID = null;
                this.TerminatorFullName = null;
                this.TerminatorName = null;
                this.TerminatorID = null;
                this.TerminatorDptName = null;
            }
            else
            {
                // Setting a terminator is what records completion: it also stamps EndTime with the
                // current local time.
                this.TerminatorFullID = executor.ID;
                this.TerminatorFullName = executor.Name;

                string user, dept;
                TaskOrgUtils.GetUserAndDeptName(executor.ID, executor.Name, out user, out dept);
                this.TerminatorDptName = dept;
                this.TerminatorName = user;
                this.TerminatorID = StringUtils.GetFileName(executor.ID, '/');

                // Each call overwrites EndTime, so the latest completion wins.
                this.EndTime = DateTime.Now;

                // Once someone has terminated the task, no participant on it is pending any
                // longer.
                this.CExecutorName = null;
                this.DoRefreshParentTerminatorName();
            }
        }

        public void GetUrgers(List<TaskExecutor> executors)
        {
            for (int i = 0; i < this.Urgers.Count; i++)
            {
                TaskUrger urger = this.Urgers[i];
                executors.Add(urger.GetUrger());
            }
        }
        public void SetUrgers(List<TaskExecutor> executors)
        {
            this.SetUrgers(executors.ToArray());
        }
        public TaskUrger TryGetUrger(TaskExecutor te) {

            for (int i = 0; i < this.Urgers.Count; i++) {
                // UrgerFullID must not be null; the first urger whose full ID equals te.ID is
                // returned.
                if (this.Urgers[i].UrgerFullID.Equals(te.ID)) return this.Urgers[i];
            }
            return null;
        }
        public void SetUrgers2(List<TaskExecutor> executors) {
            // Brings the urgers in line with the list: unknown people get a new urger, and
            // existing urgers that match are kept.
            List<TaskUrger> list = new List<TaskUrger>();
            for (int i = 0; i < executors.Count; i++) {
                TaskUrger urger = this.TryGetUrger(executors[i]);
                if (urger == null) this.SetUrgers(executors[i]);
                else list.Add(urger);
            }
            for (int i = 0; i < this.Urgers.Count; i++) { 
                // Urgers still marked IsNew are never cancelled. An older urger missing from the
                // list is cancelled rather than removed, so it stays in Urgers.
                if (this.Urgers[i].IsNew)
                {
                    continue;
                }
                else {
                    if (!list.Contains(this.Urgers[i])) this.Urgers[i].Cancel();
                }
            }
        }

        public void SetUrgers(params TaskExecutor[] executors)
        {
            // Each new urger is attached only by setting its Task property to this task.
            for (int i = 0; i < executors.Length; i++)
            {
                TaskUrger urger = new TaskUrger(true);
                urger.SetUrger(executors[i]);
                urger.Task = this;
            }
        }
        /// <summary>
        /// 真实正在执行的节点
        /// </summary>
        public string RealTask
        {
            get
            {
                // RealTask and IsController are keyed entries ("rt" and "ic") inside the single
                // composite attribute F_EXECUTION_MODE.
                return this.GetStringComplexAttribute("F_EXECUTION_MODE", "rt");
            }
            set
            {
                this.SetStringComplexAttribute("F_EXECUTION_MODE", "rt", value);
            }
        }
        /// <summary>
        /// 指控任务
        /// </summary>
        public Boolean IsController
        {
            get
            {
                // Read by GetExecutor and by Execute and Trans2, where a controller task always
                // takes the preempt path.
                return this.GetBoolComplexAttribute("F_EXECUTION_MODE", "ic");
            }
            set
            {
                this.SetBoolComplexAttribute("F_EXECUTION_MODE", "ic", value);
            }
        }

        private void UpdateChildrenStatus(TaskStatus status, TaskDelegate dgt)
        {
            // The status cascade to children. UpdateStatus has already set this task's status, so
            // this.Active below reflects the new status.
            for (int i = 0; i < this.Children.Count; i++)
            {
                Task child = this.Children[i];
                // Children without a ParentID are skipped, so tasks attached only with
                // SetParentOnly never change status along with their parent.
                if (String.IsNullOrEmpty(child.ParentID)) continue;
                // When this task became inactive, each active child takes the status, then its own
                // children, and its active successors are cancelled. For example, finishing a
                // parent finishes its active children and cancels what follows them.
                if (!this.Active && child.Active)
                {
                    child.Status = status;
                    dgt(child);
                    child.UpdateChildrenStatus(status, dgt);
                    child.UpdateNextStatus(status, dgt);
                }
                
                // This branch and the one above exclude each other. When this task is still
                // active, as with Paused, active children take the status but their successors are
                // left alone.
                if (this.Active && child.Active)
                {
                    child.Status = status;
                    dgt(child);
                    child.UpdateChildrenStatus(status, dgt);
                }

            }
        }
        private void UpdateChildrenStatus(TaskStatus status,TaskStatus oldStatus, TaskDelegate dgt)
        {
            // Changes only children exactly in oldStatus and recurses only below those. This
            // version does not check ParentID.
            for (int i = 0; i < this.Children.Count; i++)
            {
                Task child = this.Children[i];
                if (child.Status != oldStatus) continue;
                child.Status = status;
                dgt(child);
                child.UpdateChildrenStatus(status, oldStatus, dgt);
            }
        }
        private void UpdateParentStatus(TaskStatus status,Task toParent, TaskDelegate dgt)
        {
            // toParent is the last ancestor that may change. Reaching it ends the climb, and a
            // call where this task is itself toParent changes nothing.
            if (this == toParent) return;
            Task parent = this.Parent;
            if (parent == null) return;
            
            // An active parent closes only when all of its children are inactive. For example,
            // with E1 and E2 under T, finishing E1 leaves T open, and finishing E2 then finishes
            // T.
            if (parent.Active && !this.Active)
            {
                if (parent.ChildrenInActive)
                {
                    parent.Status = status;
                    dgt(parent);
                    parent.UpdateParentStatus(status, toParent, dgt);
                }
            }
            // An inactive parent with an active child is reactivated with the same status, without
            // calling the delegate, so its terminator is not reset.
            if (!parent.Active && this.Active)
            {
                parent.Status = status;
                parent.UpdateParentStatus(status, toParent, dgt);
            }
            // When both are inactive, the parent is left as it is and the climb continues.
            if (!parent.Active && !this.Active)
            {
                parent.UpdateParentStatus(status, toParent, dgt);
            }

        }
        /// <summary>
        /// 处理后续任务
        /// </summary>
        /// <param name="status">状态</param>
        /// <param name="dgt"></param>
        private void UpdateNextStatus(TaskStatus status, TaskDelegate dgt)
        {
            // Cascades only while this task is inactive, and only into successors that are still
            // active; an inactive successor ends that branch.
            for (int i = 0; i < this.Nexts.Count; i++)
            {
                Task next = this.Nexts[i];
                if (!this.Active && next.Active)
                {
                    // Successors are always Canceled, whatever status was passed; the status is
                    // only carried along the recursion.
                    next.Status = TaskStatus.Canceled;
                    dgt(next);
                    next.UpdateNextStatus(status, dgt);
                }
            }
        }

        public void UpdateStatus(TaskStatus status, TaskDelegate dgt, Task toParent, bool includeChildren) {
            // The status is set before the cascades because each helper reads this.Active. The
            // delegate then runs on this task first.
            this.Status = status;
            dgt(this);
            //修改父任务
            if (toParent != null) this.UpdateParentStatus(status, toParent, dgt);
            //修改孩子任务
            if (includeChildren) this.UpdateChildrenStatus(status, dgt);
            //处理后续任务
            if (status == TaskStatus.Canceled) this.UpdateNextStatus(status, dgt);
        }
        /// <summary>
        /// 使当前任务处于完成状态
        /// </summary>
        /// <param name="executor">执行人</param>
        /// <param name="status">任务状态</param>
        /// <param name="parent">截至父任务，该任务不再向上推移</param>
        /// <param name="children">是否一起修改下级任务的状态</param>
        /// <param name="dgt">同步操作</param>
        public void Complete(TaskExecutor executor, Task parent, TaskStatus status = TaskStatus.Finished, Boolean children = true, TaskDelegate dgt = null)
        {
            // The default delegate records the executor as terminator on every task touched. Tasks
            // other than this one also get the ".T" marker when their terminator ID is non-empty,
            // which tells cascaded completions from the direct one.
            TaskDelegate defaultDgt = delegate(Task task) {
                task.SetTerminator(executor);
                if (task == this) return;
                task.TerminatorIsTemp = true;
            };
            this.UpdateStatus(status, dgt == null ? defaultDgt : dgt, parent, children);
        }
        public void Complete(TaskExecutor executor, TaskStatus status = TaskStatus.Finished)
        {
            // With no toParent, ancestors are never changed.
            this.Complete(executor, null, status, true, null);
        }
        public void Complete2(TaskExecutor executor, TaskStatus status = TaskStatus.Finished) {
            // The cascade up stops at the owner task.
            this.Complete(executor, this.GetOwnerTask(), status, true, null);
        }
        public void CompleteSelf(TaskExecutor executor, TaskStatus status = TaskStatus.Finished)
        {
            // Completes this task, and ancestors up to the owner, without cascading into children.
            this.Complete(executor, this.GetOwnerTask(), status, false, null);

            // Used only for its side effect: each active, real, Executor-kind direct child is
            // completed fully with no parent limit, and the predicate always returns false.
            MatchTaskDelegate dgt = delegate(Task task) {

                if (task.Active)
                {
                    if (string.IsNullOrEmpty(task.ParentID)) return false;
                    if (task.Kind == TaskKind.Executor)
                        task.Complete(executor, null, status);
                }

                return false;
            };
            //同步操作其他任务
            List<Task> tasks = new List<Task>();
            this.MatchChildren(dgt, tasks, false);
        }

        /// <summary>
        /// 时规任务完成后，激活父任务节点 
        /// </summary>
        /// <param name="executor"></param>
        public void Finish(TaskExecutor executor, Task parent = null)
        {
            // The optional parent becomes the upper limit of the parent cascade.
            this.Complete(executor, parent, TaskStatus.Finished);
        }
        public void Finish2(TaskExecutor executor) {
            Task task = this.GetOwnerTask();
            this.Complete(executor, task, TaskStatus.Finished);
        }
        public void Finish3() {
            // Falls back to the creator as terminator when the task has no executor.
            TaskExecutor te = this.GetExecutor();
            if (String.IsNullOrEmpty(te.ID)) te = this.GetCreator();
            this.Finish2(te);
        }
        /// <summary>
        /// 时规任务，自动完成
        /// </summary>
        /// <param name="executor"></param>
        public void AutoFinish(TaskExecutor executor, Task parent = null)
        {
            // Inactive tasks are left untouched.
            if (this.Active) {
                this.Finish(executor, parent);
                // With no real executor, the creator fields are cleared after finishing.
                if (executor == null) this.SetCreator(null);
                else if (String.IsNullOrEmpty(executor.ID)) this.SetCreator(null);
            }
        }
        public void TryFinish(TaskExecutor executor, Task parent = null)
        {
            if (this.Active) this.Finish(executor, parent);
        }
        /// <summary>
        /// 任务激活后，但是没有被执行，而触发推进行为
        /// </summary>
        /// <param name="executor"></param>
        public void Advance(TaskExecutor executor, Task parent = null)
        {
            this.Complete(executor, parent, TaskStatus.Finished);
        }
        /// <summary>
        /// 任务激活了，并且被执行，触发推进行为
        /// </summary>
        /// <param name="executor"></param>
        private void DoAdvanceTo(TaskExecutor executor, Task task, Task owner) {

            // If the AdvanceTo target is not among the owner's descendants, the task is executed
            // normally; otherwise it is finished with no parent cascade.
            Task to = owner.TryGetChildByID(task.AdvanceTo);

            if (to == null) this.Execute(executor, TaskStatus.Finished);
            else this.Advance(executor, null);
        }
        public void Advance2(TaskExecutor executor)
        {
            // Throws TASK_IN_ACTIVE when the task is already closed.
            this.CheckActive();

            Task owner = this.GetOwnerTask();
            if (string.IsNullOrEmpty(this.AdvanceTo))
            {
                // With no AdvanceTo of its own, the real task's AdvanceTo decides; if both are
                // empty, the task runs through Execute.
                Task task = this.GetRealTask();
                if (string.IsNullOrEmpty(task.AdvanceTo)) this.Execute(executor, TaskStatus.Finished);
                else this.DoAdvanceTo(executor, task, owner);
            }
            else
            {
                this.DoAdvanceTo(executor,this, owner);
            }
        }
        /// <summary>
        /// 任务激活后，接着激活父任务，但是子任务正在执行，再把子任务取消
        /// </summary>
        /// <param name="executor"></param>
        public void Back(TaskExecutor executor, Task parent = null)
        {
            this.Complete(executor, parent, TaskStatus.Backed);
        }
        private void DoBackInSerial(TaskExecutor executor) {
            // For an Executor task under another Executor task, the real task differs from this
            // one, so the siblings are preempted first.
            Task real = this.GetRealTask();

            if (real == this)
            {
                //串行，实际执行任务都是自己，不需要改变
                //也不需要恢复，只要回退到父节点
            }
            else {
                //串行，实际任务正在处理的一定是并行任务的父任务
                this.Preempt(executor);
            }
            // Starts from the owner as the cascade limit, then narrows it based on the real task's
            // position in the prev graph.
            Task parent = this.GetOwnerTask();
            // The first task of a chain marks its active successors as Waited before the task is
            // backed.
            if (real.Prevs.Count == 0) real.WaitedNext(executor);
            else if (real.Nexts.Count == 0)
            {
                // For the last task of a chain, the parent limit is dropped unless BackTo names a
                // task with no predecessors; GetChildByID throws if BackTo is missing.
                if (string.IsNullOrEmpty(real.BackTo)) parent = null;
                else {
                    Task task = parent.GetChildByID(real.BackTo);
                    if (task.Prevs.Count == 0) { }
                    else parent = null;
                }
                
            }
            // Completes with Backed using the limit chosen above.
            this.Back(executor, parent);
        }
        /// <summary>
        /// 已激活正在处理中的任务的执行人撤销，而由先前节点中参与者再重新激活
        /// </summary>
        /// <param name="executor"></param>
        public void Back2(TaskExecutor executor)
        {
            // Preempt2 cancels competing siblings and then completes this task up to the owner
            // with status Backed.
            this.CheckActive();
            this.Preempt2(executor, TaskStatus.Backed);

        }
        /// <summary>
        /// 同任务推进行为
        /// </summary>
        /// <param name="executor"></param>
        /// <param name="parent"></param>
        public void Redirect(TaskExecutor executor, Task parent = null)
        {
            this.Complete(executor, parent, TaskStatus.Finished);
        }
        /// <summary>
        /// 恢复任务的原来参与者，抛弃现在的执行人
        /// </summary>
        /// <param name="executor"></param>
        /// <param name="parent"></param>
        public void Recover(TaskExecutor executor, Task parent = null)
        {
            this.Complete(executor, parent, TaskStatus.Recovered);
        }

        public void Trans(TaskExecutor executor, Task parent = null) {
            this.Complete(executor, parent, TaskStatus.Transed);
        }
        public void Trans2(TaskExecutor executor)
        {
            this.CheckActive();
            // The owner is kept as the limit only in controller or preempt mode, and only if it is
            // this task itself.
            Task parent = this.GetOwnerTask();

            if (this.IsController) this.Preempt(executor);
            else if (this.ExecutionModeInPreempt) this.Preempt(executor);
            else parent = null;

            // In every branch Complete receives null or this task, so no ancestor's status
            // changes; any preemption above only cancelled siblings.
            if (parent == this) { }
            else parent = null;

            this.Complete(executor,parent, TaskStatus.Transed);
        }
        /// <summary>
        /// 任务激活人中的某人跳过当前任务，激活后续任务
        /// </summary>
        /// <param name="executor"></param>
        /// <param name="parent"></param>
        public void Jump(TaskExecutor executor, Task parent = null)
        {
            this.Complete(executor, parent, TaskStatus.Finished);
        }
        /// <summary>
        /// 事规任务等待
        /// </summary>
        /// <param name="executor"></param>
        /// <param name="parent"></param>
        public void Wait(TaskExecutor executor, Task parent = null)
        {
            this.Complete(executor, parent, TaskStatus.Waiting);
        }
        /// <summary>
        /// 事规任务等待完成
        /// </summary>
        /// <param name="executor"></param>
        /// <param name="parent"></param>
        public void Waited(TaskExecutor executor, Task parent = null)
        {
            this.Complete(executor, parent, TaskStatus.Waited);
        }
        /// <summary>
        /// 锁天剩余任务
        /// </summary>
        /// <param name="executor"></param>
        /// <param name="parent"></param>
        public void Locked(TaskExecutor executor, Task parent = null)
        {
            this.Complete(executor, parent, TaskStatus.Locked);
        }
        /// <summary>
        /// 取消任务
        /// </summary>
        public void Cancel(TaskExecutor executor, Task parent = null)
        {
            this.Complete(executor, parent, TaskStatus.Canceled);
        }
        public void Cancel2(TaskExecutor executor, Task parent = null)
        {
            // Cancels this task first, then takes its executor name out of the ancestors' lists,
            // or out of the CC list for a child without a ParentID.
            this.Cancel(executor, parent);
            // Skipped when there is no name or no parent to update.
            if (String.IsNullOrEmpty(this.ExecutorName) || this.Parent == null) return;
            this.DoRefreshParentExecutorName3(this.ExecutorName, false);
        }
        public void Cancel3(TaskExecutor executor, Task parent = null) {
            this.Complete(executor, parent, TaskStatus.Canceled);
        }
        public void TryCancel(TaskExecutor executor, Task parent = null) {
            if (Active) this.Cancel(executor, parent);
        }
        /// <summary>
        /// 取消孩子任务，针对附属任务
        /// </summary>
        /// <param name="executor"></param>
        public void CancelChildren(TaskExecutor executor)
        {
            // Only real, active children are cancelled; each cancellation cascades into that
            // child's children and active successors.
            for (int i = 0; i < this._children.Count; i++) {
                if (String.IsNullOrEmpty(this._children[i].ParentID)) continue;
                if (this._children[i].Active)
                    this._children[i].Cancel(executor, null);
            }
        }
        /// <summary>
        /// 暂停指令，用于接管
        /// </summary>
        public void Pause(TaskExecutor executor, Task parent = null, Boolean children = true)
        {
            // Paused is still active, so children are paused through the branch for an active
            // parent and successors are left untouched.
            this.Complete(executor, parent, TaskStatus.Paused, children);
        }
        /// <summary>
        /// 播放指令，用于接管
        /// </summary>
        public void Play()
        {
            // Resuming clears the terminator on every task it touches.
            TaskDelegate dgt = delegate(Task task) {
                task.SetTerminator(null);
            };
            // Returns this task and its active real descendants to Running; finished or cancelled
            // descendants stay as they are.
            this.UpdateStatus(TaskStatus.Running, dgt, null, true);
        }
        public void PlaySelf(TaskStatus status = TaskStatus.Finished) {

            // Compares against this task's current status before it changes, so Executor children
            // paused along with it are resumed first.
            MatchTaskDelegate dgt1 = delegate(Task task){
                
                if (task.Status == this.Status)
                {
                    if (task.Kind == TaskKind.Executor)
                        task.PlaySelf(TaskStatus.Finished);
                }
                return false;
            };
            TaskDelegate dgt2 = delegate(Task task) {
                task.SetTerminator(null);
            };

            List<Task> tasks = new List<Task>();
            this.MatchChildren(dgt1, tasks, false);
            // This task goes to Running last, with its terminator cleared and no cascade into
            // children.
            this.UpdateStatus(TaskStatus.Running, dgt2, null, false);
        }
        /// <summary>
        /// 唤醒，针对接管
        /// </summary>
        public void Awaken(Task parent = null)
        {
            // An empty delegate keeps terminators as they were.
            TaskDelegate dgt = delegate(Task task) {
            };
            this.UpdateStatus(TaskStatus.Running, dgt, parent, false);
            // Then only descendants that are exactly Paused, reached through other Paused
            // descendants, become Running.
            this.UpdateChildrenStatus(TaskStatus.Running, TaskStatus.Paused, dgt);
        }
        /// <summary>
        /// 结束任任务，用于退出流程
        /// </summary>
        /// <param name="executor"></param>
        /// <param name="parent"></param>
        /// <param name="children"></param>
        public void Abort(TaskExecutor executor, Task parent = null, Boolean children = true)
        {
            this.Complete(executor, parent, TaskStatus.Aborted, children);
        }
        public void CompleteParent(TaskExecutor executor)
        {
            // Walks every ancestor, including those that stay active, so a higher ancestor can
            // still close.
            Task parent = this.Parent;
            while (parent != null) { 
                // An ancestor closes with this task's status only when it is active and all of its
                // children are inactive; that Complete has no parent limit.
                if (parent.Active&&parent.ChildrenInActive)parent.Complete(executor, this.Status);
                parent = parent.Parent;
            }
        }
        private void DoPreempt(TaskExecutor executor, Task outTask)
        {
            // outTask is the branch leading to the preempting task, so it survives.
            for (int i = 0; i < this.Children.Count; i++)
            {
                Task child = this.Children[i];
                if (child == outTask) continue;
                if (!child.Active) continue;
                // Cancelled with a null executor, so the default delegate clears these tasks'
                // terminators.
                child.Cancel(null, null);
            }
        }
        /// <summary>
        /// 抢占式任务,取得任务令牌
        /// </summary>
        /// <param name="executor"></param>
        public void Preempt(TaskExecutor executor)
        {
            //先把当前流程任务取消
            this.DoPreempt(executor, null);
            //得到流程任务父任务
            Task task = this.GetOwnerTask();
            // Only this task's children are cancelled when it is its own owner. Otherwise every
            // level between this task and the owner cancels its other active children. For
            // example, with Executor tasks A1 and A2 under task A, preempting A1 cancels A2.
            if (task == this)
            {
                //当前任务已经是流程任务父任务
            }
            else
            {
                // outTask and current move up together, so at each level the child on the path is
                // kept.
                Task outTask = this;
                Task current = this.Parent;
                while (true)
                {
                    current.DoPreempt(executor, outTask);
                    if (current == task) break;
                    else {
                        outTask = current;
                        current = outTask.Parent;
                    }
                }
            }
            // The preempting person becomes the executor when the task had none.
            if (String.IsNullOrEmpty(this.ExecutorFullID)) this.SetExecutor(executor);
        }
        public void Preempt2(TaskExecutor executor, TaskStatus status = TaskStatus.Finished) {
            this.Preempt(executor);
            this.Complete2(executor, status);
        }
        public void Preempt3(TaskExecutor executor, TaskStatus status = TaskStatus.Finished)
        {
            // Cancels real children with the executor recorded as terminator; the preempt that
            // follows would otherwise cancel them with no terminator.
            if (this.Children.Count > 0) 
                this.CancelChildren(executor);
            this.Preempt2(executor, status);
        }
        /// <summary>
        /// 串行任务，通过推进行为方式激活后续任务
        /// </summary>
        /// <param name="executor"></param>
        public void Serial(TaskExecutor executor, TaskStatus status = TaskStatus.Finished)
        {
            // Completes up to the owner first, so that the successors' predecessor is closed
            // before they are activated.
            this.Complete2(executor, status);
            // With no successors of its own, as an executor subtask has, the real task's
            // successors are activated, but only once the real task is no longer active.
            if (this.Nexts.Count == 0)
            {
                //当前任务处于子任务中
                Task task = this.GetRealTask();
                if (task.Active) { 
                    //任务没有正常处理，仍然处于激活状态
                }
                else task.ActiveNext();
            }
            else this.ActiveNext();
        }
        private float GetRate(int count, int total) {
            float x = count;
            float y = total;
            // Float division, so 1 of 3 gives about 33.33. A total of 0 gives NaN, and every >=
            // comparison with NaN is false.
            return x / y * 100;
        }
        /// <summary>
        /// 计算完成度
        /// </summary>
        /// <returns></returns>
        public float GetChildrenFinishRate() {

            // Counts every inactive child, including unreal ones; with no children the rate is
            // NaN.
            int finishedCount = 0;

            for (int i = 0; i < this.Children.Count; i++) {
                if (this.Children[i].Active == false) finishedCount++;
            }

            return GetRate(finishedCount, this.Children.Count);

        }

        /// <summary>
        /// 并行任务完成处理
        /// </summary>
        /// <param name="executor"></param>
        /// <param name="status"></param>
        private void DoParallel1(TaskExecutor executor, TaskStatus status = TaskStatus.Finished)
        {
            // Closes this task up to the owner first.
            this.Complete2(executor, status);
            // A threshold of 100 needs every child closed, which the parent cascade in Complete
            // already handles.
            if (this.FinishRage == 100) return;
            Task parent = this.Parent;
            if (parent == null) return;
            if (!parent.Active) return;
            // The early close applies only when the parent uses the same threshold as this task.
            if (parent.FinishRage == this.FinishRage)
            {
                float rate = parent.GetChildrenFinishRate();
                // Once the share of inactive children reaches the threshold, the remaining
                // siblings are cancelled and the parent completes. For example, with a threshold
                // of 60 and 5 children, the parent completes when the third child closes.
                if (rate >= parent.FinishRage)
                {
                    for (int i = 0; i < parent.Children.Count; i++)
                    {
                        if (parent.Children[i].Active) parent.Children[i].Cancel(executor, null);
                    }
                    parent.Complete(executor, status);
                }
            }
        }
        /// <summary>
        /// 并行任务开始处理
        /// </summary>
        private Task DoNewExecutorTask(Task task, TaskExecutor te) {
            // Built with true; CloneForNew leaves out F_ID, so the new task keeps the ID and the
            // IsNew flag of its own initialisation.
            Task executorTask = new Task(true);
            // Only attributes and variables are copied, not tokens, tips, urgers or prophets.
            task.CloneForNew(executorTask);
            executorTask.Kind = TaskKind.Executor;
            // The full Parent setter also sets ParentID and FlowID and fills in empty fields from
            // the template task.
            executorTask.Parent = task;

            executorTask.SetExecutor(te);

            return executorTask;
        }
        /// <summary>
        /// 对于有执行人的情况，当前参与者不再是现有的执行人
        /// </summary>
        /// <param name="executor"></param>
        /// <param name="status"></param>
        private void DoParallel2(TaskExecutor executor, TaskStatus status = TaskStatus.Finished) {

            //这里的parent是子任务，而不是父任务
            String id = StringUtils.GetFileName(executor.ID, '/');

            // The executor's login-ID segment is matched by substring against the Executor-kind
            // children, and a child is created for a person who has none yet.
            Task parent = this.TryGetExecutorTask2(id);
            if (parent == null)
                parent = this.DoNewExecutorTask(this, executor);
            if (parent.Active) parent.Complete(executor, status);

            int actedCount = 0;
            // The group's members, deduplicated by ID, form the denominator. A member counts as
            // having acted once a child with a matching ID exists, whatever that child's status.
            List<TaskExecutor> executors = TaskOrgUtils.GetPersons(this.ExecutorFullID);

            List<TaskExecutor> list = TaskOrgUtils.DistinctExecutorsByID(executors);
            for (int i = 0; i < list.Count; i++)
            {
                id = StringUtils.GetFileName(list[i].ID, '/');
                Task task = this.TryGetExecutorTask2(id);
                if (task == null) continue;
                // Only members with a matching child raise the count.
                actedCount++;
            }

            // For example, a group of 4 with a threshold of 50 reaches 2 of 4 (50%) on the second
            // distinct person, which then closes this task through DoParallel1.
            float rate = this.GetRate(actedCount, list.Count);

            if (rate >= this.FinishRage) DoParallel1(executor, status);
        }
        /// <summary>
        /// 并行任务，需要等同级别的任务执行完成后，才能激活后续节点
        /// </summary>
        /// <param name="executor"></param>
        public void Parallel(TaskExecutor executor, TaskStatus status = TaskStatus.Finished)
        {
            // A task with no executor or a single person completes at once; a group counts each
            // person's completion first.
            if (string.IsNullOrEmpty(this.ExecutorFullID)) this.DoParallel1(executor, status);
            else if (this.ExecutorIsPerson) this.DoParallel1(executor, status);
            else this.DoParallel2(executor, status);
        }
        public void Execute2(TaskExecutor executor, TaskStatus status = TaskStatus.Finished) {
            this.CheckActive();
            this.Execute(executor, status);
        }
        /// <summary>
        /// 按照指控经理设定的方式处理
        /// </summary>
        /// <param name="executor"></param>
        public void Execute(TaskExecutor executor, TaskStatus status = TaskStatus.Finished)
        {
            // Order of precedence: the controller flag, then preempt mode, then serial mode, and
            // parallel handling otherwise. The first two take the same preempt-then-complete path.
            if (this.IsController)
            {
                //最优先
                this.Preempt2(executor, status);
            }
            else
            {
                if (this.ExecutionModeInPreempt)
                {
                    //第二优先
                    this.Preempt2(executor, status);
                }
                else if (this.ExecutionModeInSerial)
                {
                    //正常
                    this.Serial(executor, status);
                }
                else
                {
                    //代理
                    this.Parallel(executor, status);
                }
            }
        }
        #endregion

        #region other
        public void AddToken(TaskToken token)
        {
            this._tokens.Add(token);
        }
        public List<TaskToken> Tokens{
            get
            {
                return this._tokens;
            }
        }
        public void ClearTokens()
        {
            this._tokens.Clear();
        }

        public TaskVariable FindVariableByName(string name)
        {
            for (int i = 0; i < this._variables.Count; i++)
            {
                // Uses exact Equals, so the match is case-sensitive; returns the first variable
                // with that name, or null. A variable's Name must not be null.
                if (this._variables[i].Name.Equals(name)) return this._variables[i];
            }
            return null;
        }
        public void AddVariable(TaskVariable var)
        {
            this._variables.Add(var);
        }
        public List<TaskVariable> Variables {
            get {
                return this._variables;
            }
        }
        public void ClearVariables() {
            this._variables.Clear();
        }

        public void AddTips(TaskTips tips) {
            this._tips.Add(tips);
        }
        public List<TaskTips> Tips
        {
            get
            {
                return this._tips;
            }
        }
        public void ClearTips()
        {
            this._tips.Clear();
        }


        public void AddUrger(TaskUrger urger)
        {
            this._urgers.Add(urger);
        }
        public List<TaskUrger> Urgers
        {
            get
            {
                return this._urgers;
            }
        }
        public void ClearUrgers()
        {
            this._urgers.Clear();
        }
        /// <summary>
        /// 添加抄送
        /// </summary>
        /// <param name="item"></param>
        public void AddProphet(TaskControlItem item)
        {
            // The first prophet acts as the container for all control items and is created on
            // demand.
            if (this.Prophets.Count == 0) { 
                TaskProphet prophet = new TaskProphet(true);
                // Setting Task is how the new prophet is attached; the line below indexes
                // Prophets[0], so this assignment has to make it appear in the list.
                prophet.Task = this; 
            }
            this.Prophets[0].AddItem(item);
        }
        /// <summary>
        /// 复原某个抄送
        /// </summary>
        /// <param name="item"></param>
        public void RemoveProphet(TaskControlItem item) {
            // Throws ArgumentOutOfRangeException when the task has no prophet.
            this.Prophets[0].RemoveItem(item);
        }
        public void AddProphet(TaskProphet prophet)
        {
            this._prophets.Add(prophet);
        }
        public void ClearProphet() {
            if (this._prophets.Count == 0) return;
            // Empties the first prophet's items but keeps the prophet itself; ClearProphets
            // removes every prophet.
            this._prophets[0].ClearItems();
        }
        public void ClearProphets()
        {
            this._prophets.Clear();
        }
        /// <summary>
        /// 根据活动定义ID取得抄送
        /// </summary>
        /// <param name="unitFCode"></param>
        /// <returns></returns>
        public TaskControlItem TryGetInProphets(string unitFCode) {
            for (int i = 0; i < this.Prophets.Count; i++) { 
                // Prophets are searched in order and the first control item for the unit code is
                // returned.
                TaskControlItem control = this.Prophets[i].TryGetTaskControlItem(unitFCode);
                if (control == null) continue;
                return control;
            }
            return null;
        }
        public List<TaskProphet> Prophets
        {
            get
            {
                return this._prophets;
            }
        }
        #endregion

        #region clone
        public void CloneVariables(Task task, bool includeID = true)
        {
            string ids = "";
            // With includeID false, F_ID is passed as the excluded name, so the copies get no
            // source ID.
            if (!includeID) ids = "F_ID";
            for (int i = 0; i < this._variables.Count; i++)
            {
                TaskVariable var = new TaskVariable(includeID);
                this._variables[i].CloneTo(var, new string[] { ids });
                var.Task = task;
            }
        }

        public void CloneTokens(Task task, bool includeID = true)
        {
            string ids = "";
            if (!includeID) ids = "F_ID";
            for (int i = 0; i < this._tokens.Count; i++)
            {
                TaskToken token = new TaskToken(includeID);
                this._tokens[i].CloneTo(token, new string[] { ids });
                token.Task = task;
            }

        }
        public void CloneProphets(Task task, bool includeID = true)
        {
            string ids = "";
            if (!includeID) ids = "F_ID";
            for (int i = 0; i < this._prophets.Count; i++)
            {
                TaskProphet prophet = new TaskProphet(includeID);
                this._prophets[i].CloneTo(prophet, new string[] { ids });
                prophet.Task = task;
            }
        }
        public void CloneTips(Task task, bool includeID = true)
        {
            string ids = "";
            if (!includeID) ids = "F_ID";
            for (int i = 0; i < this._tips.Count; i++)
            {
                TaskTips tips = new TaskTips(includeID);
                this._tips[i].CloneTo(tips, new string[] { ids });
                tips.Task = task;
            }
        }
        public void CloneListeners(Task task, bool includeID = true)
        {
            string ids = "";
            if (!includeID) ids = "F_ID";
            // Copies the variable list in the same way as CloneVariables.
            for (int i = 0; i < this._variables.Count; i++)
            {
                TaskVariable var = new TaskVariable(includeID);
                this._variables[i].CloneTo(var, new string[] { ids });
                var.Task = task;
            }
        }
        public void CloneUrgers(Task task, bool includeID = true)
        {
            string ids = "";
            if (!includeID) ids = "F_ID";
            for (int i = 0; i < this._urgers.Count; i++)
            {
                TaskUrger item = new TaskUrger(includeID);
                this._urgers[i].CloneTo(item, new string[] { ids });
                item.Task = task;
            }
        }
        public void CloneSelfOnlyTo(Task task, bool includeID) {
            string ids = "";
            if (!includeID) ids = "F_ID";
            // BaseTask values are copied first, then both Hashtables; the target's tables must not
            // already hold any of the same keys.
            this.CloneTo(task, new string[] { ids });
            
            foreach (DictionaryEntry kv in this._attributes)
            {
                task._attributes.Add(kv.Key, kv.Value);
            }
            foreach (DictionaryEntry kv in this._properties)
            {
                task._properties.Add(kv.Key, kv.Value);
            }
        }
        /// <summary>
        /// 会包括新
        /// </summary>
        /// <param name="task"></param>
        public void CloneTo(Task task, bool includeID = true)
        {
            // Copies this task's own data and its owned lists, but not children, parent or
            // prev/next links.
            this.CloneSelfOnlyTo(task, includeID);

            this.CloneVariables(task, includeID);

            this.CloneTokens(task, includeID);

            this.CloneProphets(task, includeID);

            this.CloneTips(task, includeID);

            this.CloneUrgers(task, includeID);
        }
        /// <summary>
        /// 会保留新
        /// </summary>
        /// <param name="task"></param>
        public void CloneForNew(Task task)
        {
            // Remembers the target's IsNew flag because the copy would replace it.
            Boolean isNew = task.IsNew;

            this.CloneSelfOnlyTo(task, false);
            this.CloneVariables(task, false);

            // The target keeps its own new-task state and, because F_ID was excluded, its own ID.
            task.IsNew = isNew;
        }
        private void DoCloneChildren(Task task, Dictionary<string, Task> tasks, bool includeID = true)
        {
            for (int i = 0; i < this.Children.Count; i++)
            {
                // Each clone is built with false and then filled by CloneTo.
                Task child = new Task(false);
                this.Children[i].CloneTo(child, includeID);
                // The full Parent setter gives every clone a ParentID, including clones whose
                // source had none, and applies DoCopyValueFrom.
                child.Parent = task;
                // Dictionary.Add throws if two clones share an ID.
                if (tasks != null) tasks.Add(child.ID, child);
                if (this.Children[i].Children.Count > 0)
                    this.Children[i].DoCloneChildren(child, tasks,includeID);
            }
        }
        public void CloneChildren(Task task, bool includeID = true)
        {
            this.DoCloneChildren(task, null, includeID);
        }

        private void DoConnect(Dictionary<string, Task> tasks)
        {
            // Rebuilds links from the stored IDs. A PrevID or NextID that points outside the
            // cloned set throws KeyNotFoundException.
            foreach (KeyValuePair<string, Task> kv in tasks)
            {
                Task task = kv.Value;
                // When A.NextID is B and B.PrevID is A, the second call finds the link already
                // present and returns, so the link is not added twice.
                if (!String.IsNullOrEmpty(task.NextID))
                    task.AddNextTask(tasks[task.NextID]);
                if (!String.IsNullOrEmpty(task.PrevID))
                    task.AddPervTask(tasks[task.PrevID]);
            }
        }
        private void DoCloneAll(Task task, Dictionary<string, Task> tasks)
        {
            // The root is cloned with its IDs and registered before its descendants, so every ID
            // can be resolved when connecting.
            this.CloneTo(task);
            tasks.Add(task.ID, task);
            this.DoCloneChildren(task, tasks, true);

            this.DoConnect(tasks);
        }
        /// <summary>
        /// 克隆整个流程图
        /// </summary>
        /// <param name="task"></param>
        public void CloneAll(Task task)
        {
            Dictionary<string, Task> tasks = new Dictionary<string, Task>();
            this.DoCloneAll(task, tasks);
        }
        /// <summary>
        /// 克隆所在流程，并返回对应id的指定的流程任务
        /// </summary>
        /// <param name="id">要取得的ID</param>
        /// <returns></returns>
        public Task CloneFlow(string id) {
            // The whole tree from the top ancestor is cloned, not just this task's branch.
            Task task = this.GetRootParent();
            Task root = new Task(false);

            Dictionary<string, Task> tasks = new Dictionary<string, Task>();

            task.DoCloneAll(root, tasks);

            // Throws KeyNotFoundException when no cloned task has that ID.
            return tasks[id];

        }
        private void DoCloneChildren(Task to, Dictionary<string, Task> tasks)
        {

            // This overload sets the parent fields directly, so ParentID comes from the copied
            // attributes and no values are inherited.
            for (int i = 0; i < this._children.Count; i++)
            {
                Task toChild = new Task(false);
                this._children[i].CloneTo(toChild, true);
                this._children[i].DoCloneChildren(toChild, tasks);
                // Descendants are registered before the child itself because the recursion runs
                // first.
                toChild._parent = to;
                to._children.Add(toChild);
                tasks.Add(toChild.ID, toChild);
            }
        }
        /// <summary>
        /// 克隆出一个新任务，不包含原有任务
        /// </summary>
        /// <returns></returns>
        public Task Clone(bool children = true)
        {
            // Cloned with IDs so that PrevID, NextID and token references can be resolved within
            // the copy.
            Task task = new Task(false);
            this.CloneTo(task);
            if (children == true)
            {
                Dictionary<string, Task> tasks = new Dictionary<string, Task>();
                tasks.Add(task.ID, task);
                this.DoCloneChildren(task, tasks);

                foreach (KeyValuePair<string, Task> kv in tasks)
                {
                    Task value = kv.Value;
                    // Links are added straight to the lists, without the ID changes that
                    // AddPervTask and AddNextTask make.
                    if (!string.IsNullOrEmpty(value.PrevID))
                    {
                        Task prev = tasks[value.PrevID];
                        value._prevs.Add(prev);
                        prev._nexts.Add(value);
                    }
                    if (!string.IsNullOrEmpty(value.NextID))
                    {
                        Task next = tasks[value.NextID];
                        value._nexts.Add(next);
                        next._prevs.Add(value);
                    }
                    // Token endpoints are pointed at the cloned tasks. An ID outside the cloned
                    // subtree throws KeyNotFoundException.
                    for (int i = 0; i < value._tokens.Count; i++)
                    {
                        TaskToken token = value._tokens[i];
                        if (!String.IsNullOrEmpty(token.FromTaskID))
                        {
                            Task from = tasks[token.FromTaskID];
                            token.FromTask = from;
                        }
                        if (!String.IsNullOrEmpty(token.ToTaskID))
                        {
                            Task to = tasks[token.ToTaskID];
                            token.ToTask = to;
                        }
                    }
                }
            }
            return task;
        }
        /// <summary>
        /// 克隆出流程任务，id为参数
        /// </summary>
        /// <returns></returns>
        public Task CloneFlow() {
            // The clone starts at the flow task above this one, not at this task.
            Task current = this.GetFlowTask();
            Task task = current.Clone(true);
            // Returns the copy of this task inside the cloned flow.
            return task.GetTaskInChildren(this.ID);
        }
        #endregion
        #region prevs
        public void MatchPrevTasks(List<Task> tasks, MatchTaskDelegate dgt, Boolean include = true, Boolean goon = false)
        {
            for (int i = 0; i < this._prevs.Count; i++)
            {
                Task task = this._prevs[i];
                // Tasks already in the list are skipped, which also keeps cycles from looping.
                if (tasks.Contains(task))
                {
                    continue;
                }
                // A match is added, and the walk continues past it only when goon is true. A
                // non-match is walked through only when include is true. For example, on chain
                // A→B→C, searching from C for A passes through B and stops at A.
                if (dgt(task))
                {
                    tasks.Add(task);
                    if (goon) task.MatchPrevTasks(tasks, dgt, include, goon);
                }
                else if (include) task.MatchPrevTasks(tasks, dgt, include, goon);
            }
        }
        public void GetPrevTasksInUnit(string unitFID, List<Task> tasks,bool parent=false) {
            List<string> list = new List<string>();
            list.Add(unitFID);
            this.GetPrevTasksInUnits(list, tasks, parent);
        }
        public void GetPrevTasksInUnit(string processID, string unitID,List<Task> tasks, bool parent = false)
        {
            // The full unit code is built as processID.unitID.
            this.GetPrevTasksInUnit(string.Format("{0}.{1}",processID,unitID), tasks, parent);
        }
        public void GetPrevTasksInUnits(List<string> units,List<Task> tasks,bool parent=false) {
            this.GetPrevTasksInUnits(tasks,parent,units.ToArray());
        }
        /// <summary>
        /// 在整个流程图中根据活动定义ID取得最前面的一个流程任务
        /// </summary>
        /// <param name="units">活动定义的ID</param>
        /// <param name="tasks">实例</param>
        public void GetPrevTasksInUnits(List<Task> tasks, Boolean parent = false, params string[] units)
        {

            // Uses goon true, so matches lying behind other matches are collected too.
            MatchTaskDelegate dgt = delegate(Task task)
            {
                return units.Contains(task.UnitFCode); 
            }; 
            this.MatchPrevTasks(tasks, dgt, true, true);

            // Ancestors' predecessors are added as well, with goon false, so each path stops at
            // its first match.
            if (parent) {
                Task p = this.Parent;
                while (p != null)
                {
                    p.MatchPrevTasks(tasks, dgt, true, false);
                    p = p.Parent;
                }
            }
        }
        /// <summary>
        /// 在整个流程图中根据活动定义ID取得最前面的一个流程任务
        /// </summary>
        /// <param name="units">活动定义的ID</param>
        /// <param name="tasks">实例</param>
        public void GetPrevTasksInUnits2(List<string> units,List<Task> tasks, bool parent = false)
        {
            // The predicate adds matches itself and always returns false, so the walk covers every
            // predecessor.
            MatchTaskDelegate dgt = delegate(Task task)
            {
                if (units.Contains(task.UnitFCode))
                {
                    Boolean found = false;
                    // Keeps only the first task found per unit code in depth-first order, so the
                    // list ends with at most one task per unit.
                    for (int i = 0; i < tasks.Count; i++) if (tasks[i].UnitFCode.Equals(task.UnitFCode)) { found = true; break; }
                    if (found) { }
                    else tasks.Add(task);
                }
                return false;
            };
            this.MatchPrevTasks(tasks, dgt, true, true);

            if (parent)
            {
                Task p = this.Parent;
                while (p != null)
                {
                    p.MatchPrevTasks(tasks, dgt, true, false);
                    p = p.Parent;
                }
            }
        }
        /// <summary>
        /// 取得先前的用户任务
        /// </summary>
        /// <returns></returns>
        public void GetPrevUserTasks(List<Task> tasks, bool all = false, bool parent = false) {
            // With all false, only the nearest user task on each path is collected.
            MatchTaskDelegate dgt = delegate(Task task) { 
                return task.UserTask; 
            };
            this.MatchPrevTasks(tasks, dgt, true, all);

            if (parent) {
                // The ancestor fallback runs only when nothing was found, and it stops at the
                // first ancestor whose predecessors yield any user task.
                if (tasks.Count == 0) {
                    Task p = this.Parent;
                    while (p != null) {
                        p.MatchPrevTasks(tasks, dgt, true, all);
                        p = p.Parent;
                        if (tasks.Count == 0) continue;
                        else break;
                    }
                }
            }
        }
        public void GetRootUserTasks(List<Task> tasks, bool parent=false)
        {
            List<Task> tasks2 = new List<Task>();
            MatchTaskDelegate dgt = delegate(Task task)
            {
                if (task.UserTask) {
                    tasks2.Clear();
                    this.GetPrevUserTasks(tasks2, false, parent);
                    return (tasks2.Count == 0);
                }
                return false;
            };
            this.MatchPrevTasks(tasks, dgt);
        }
        public Task TryGetPrevTaskByID(string id)
        {
            MatchTaskDelegate dgt = delegate(Task task)
            {
                return task.ID.Equals(id);
            };
            List<Task> tasks = new List<Task>();
            // Searches predecessors at any depth but not this task itself.
            this.MatchPrevTasks(tasks, dgt, true, false);
            if (tasks.Count == 0) return null;
            return tasks[0];
        }

        public Task GetPrevTaskByID(string id) {
            Task task = this.TryGetPrevTaskByID(id);

            if (task == null) throw new VALRELIOTaskException(TaskErrorCode.NOT_FOUND_PREV_TASK, this.ID, id);
            return task;
        }
        /// <summary>
        /// 在整个流程图中根据活动定义ID取得最前面的一个流程任务
        /// </summary>
        /// <param name="id">活动定义的ID</param>
        /// <returns>实例</returns>
        public Task GetPrevTaskByID2(string id) {
            // The fallback searches the parent and its whole subtree, then each higher ancestor's
            // descendants, stopping at the first level that yields a match.
            MatchTaskDelegate dgt = delegate(Task task){
                return task.ID.Equals(id);
            };
            Task task = this.TryGetPrevTaskByID(id);
            if (task == null)
            {
                List<Task> tasks = new List<Task>();
                // Needs a parent whenever the ID is not among the predecessors.
                this.Parent.MatchChildren2(dgt, tasks, true);
                if (tasks.Count == 0)
                {
                    Task p = this.Parent.Parent;
                    // Climbs only while nothing has been found, and throws NOT_FOUND_PREV_TASK
                    // after the top.
                    while (tasks.Count == 0) {
                        if (p == null) break;
                        p.MatchChildren(dgt, tasks, true);
                        p = p.Parent;
                    }
                }
                if (tasks.Count == 0) throw new VALRELIOTaskException(TaskErrorCode.NOT_FOUND_PREV_TASK, this.ID, id);
                return tasks[0];
            }
            return task;
        }
        public Task GetPrevTaskByID3(string id) {
            // An empty ID means this task itself.
            if (string.IsNullOrEmpty(id)) return this;
            return this.GetPrevTaskByID2(id);
        }
        public Task GetAdvanceToTask() {

            // Returns null when there is no AdvanceTo; GetAdvanceToTask2 returns this task in that
            // case.
            if (String.IsNullOrEmpty(this.AdvanceTo)) return null;

            return this.GetPrevTaskByID3(this.AdvanceTo);

        }
        public Task GetAdvanceToTask2() {
            // Falls back to this task instead of null.
            if (String.IsNullOrEmpty(this.AdvanceTo)) return this;
            return this.GetAdvanceToTask();
        }
        #endregion

        #region nexts
        public void MatchNextTasks(List<Task> tasks, MatchTaskDelegate dgt, bool include = true, bool goon = false)
        {
            for (int i = 0; i < this._nexts.Count; i++)
            {
                Task task = this._nexts[i];
                // Unlike MatchPrevTasks, a task already in the list is still walked through when
                // goon is set.
                if (tasks.Contains(task))
                {
                    // With goon true, the walk continues past found tasks to reach matches further
                    // along.
                    if (goon) task.MatchNextTasks(tasks, dgt, include, goon);
                    continue;
                }
                if (dgt.Invoke(task))
                {
                    tasks.Add(task);
                    if (goon) task.MatchNextTasks(tasks, dgt, include, goon);
                }
                else if (include) task.MatchNextTasks(tasks, dgt, include, goon);
            }
        }
        public Task GetNextTaskByID(string id)
        {
            MatchTaskDelegate dgt = delegate(Task task)
            {
                return task.ID.Equals(id);
            };
            List<Task> nextTasks = new List<Task>();
            // Returns null instead of throwing when no successor has the ID.
            this.MatchNextTasks(nextTasks, dgt, true);
            if (nextTasks.Count == 0) return null;
            return nextTasks[0];
        }
        /// <summary>
        /// 取得后续激活的任务
        /// </summary>
        /// <param name="tasks"></param>
        public void GetActiveNextTasks(List<Task> tasks)
        {
            // Finds the nearest active successor on each path, walking through inactive ones.
            MatchTaskDelegate dgt = delegate(Task task)
            {
                return task.Active;
            };
            this.MatchNextTasks(tasks, dgt);
        }

        public void GetActiveNextTasks2(List<Task> tasks)
        {
            MatchTaskDelegate dgt = delegate(Task task)
            {
                return task.Active;
            };
            // Checks only direct successors: include and goon are both false.
            this.MatchNextTasks(tasks, dgt, false, false);
        }
        /// <summary>
        /// 项目任务节点中获取指定定义的流程任务
        /// </summary>
        /// <param name="units"></param>
        /// <param name="tasks"></param>
        public void GetActiveNextTasksInUnits(List<string> units, List<Task> tasks)
        {
            MatchTaskDelegate dgt = delegate(Task task)
            {
                if (task.Active) { 
                    // The key is built as processCode.unitCode, the same shape GetNextTasksInUnit
                    // builds.
                    String key = task.ProcessCode + "." + task.UnitCode;
                    return units.Contains(key);
                }
                return false;
            };
            this.MatchNextTasks(tasks, dgt);
        }
        public void GetNextTasksInUnits(List<string> units, List<Task> tasks) {
            MatchTaskDelegate dgt = delegate(Task task) {
                return units.Contains(task.UnitFCode);
            };
            // Collects every matching successor, including those behind earlier matches.
            this.MatchNextTasks(tasks, dgt, true, true);
        }
        public void GetNextTasksInUnit(string unitFID, List<Task> tasks)
        {
            List<string> list = new List<string>();
            list.Add(unitFID);
            this.GetNextTasksInUnits(list, tasks); 
        }
        public void GetNextTasksInUnit(string processID, string unitID, List<Task> tasks)
        {
            this.GetNextTasksInUnit(string.Format("{0}.{1}",processID,unitID), tasks);
        }
        /// <summary>
        /// 取得后续的用户任务
        /// </summary>
        /// <returns></returns>
        public void GetNextUserTasks(List<Task> tasks) {
            MatchTaskDelegate dgt = delegate(Task task) {

                return task.UserTask;

            };
            this.MatchNextTasks(tasks, dgt); 
        }
        /// <summary>
        /// 取得后续的用户任务
        /// </summary>
        /// <returns></returns>
        public void GetNextTasks(List<Task> tasks, Boolean all) {
            MatchTaskDelegate dgt = delegate(Task task)
            {

                return true;

            };
            // all true collects every reachable successor; false collects only direct successors.
            this.MatchNextTasks(tasks, dgt, all, all);
        }

        public void GetChangedNextTasks(List<Task> tasks)
        {
            MatchTaskDelegate dgt = delegate(Task task)
            {

                return task.NeedSave;

            };
            // Collects every reachable successor that needs saving.
            this.MatchNextTasks(tasks, dgt, true, true);
        }
        #endregion
        #region route permill
        /// <summary>
        /// 激活后续任务，和Start方法共用
        /// </summary>
        public void ActiveNext()
        {
            // Only direct successors move, and only from Waiting or Canceled to Running. There is
            // no delegate or cascade, so terminators are left as they are.
            for (int i = 0; i < this.Nexts.Count; i++)
                if (this.Nexts[i].Status == TaskStatus.Waiting)
                    this.Nexts[i].Status = TaskStatus.Running;
                else if (this.Nexts[i].Status ==TaskStatus.Canceled)
                    this.Nexts[i].Status = TaskStatus.Running;
        }
        public void CancelNext(TaskExecutor executor)
        {
            for (int i = 0; i < this._nexts.Count; i++)
            {
                // Active successors are cancelled and the walk continues through inactive ones
                // too, so every active task downstream is reached.
                if (this._nexts[i].Active)
                {
                    this._nexts[i].Cancel(executor, null);
                    this._nexts[i].CancelNext(executor);
                }
                else this._nexts[i].CancelNext(executor);
            }
        }
        public void CancelNext2(TaskExecutor executor) {
            if (this.Active) this.Cancel(executor, null);
            this.CancelNext(executor);
        }
        public void WaitedNext(TaskExecutor executor)
        {
            for (int i = 0; i < this._nexts.Count; i++)
            {
                // Waited is still active, so Complete does not cascade to successors here; this
                // loop walks them itself and stops at the first inactive one on each path.
                if (this._nexts[i].Active)
                {
                    this._nexts[i].Waited(executor, null);
                    this._nexts[i].WaitedNext(executor);
                }
            }
        }
        public void WaitNext(TaskExecutor executor)
        {
            for (int i = 0; i < this._nexts.Count; i++)
            {
                // Same walk as WaitedNext, applying Waiting instead.
                if (this._nexts[i].Active)
                {
                    this._nexts[i].Wait(executor, null);
                    this._nexts[i].WaitNext(executor);
                }
            }
        }
        #endregion
        #region children

        public void MatchChildren(MatchTaskDelegate dgt, List<Task> tasks, bool include = false)
        {
            for (int i = 0; i < this._children.Count; i++)
            {
                Task child = this._children[i];
                // There is no duplicate check and this task itself is not tested. The predicate
                // runs on each child visited, which predicates with side effects such as Reset2
                // and CompleteSelf rely on.
                if (dgt(child)) tasks.Add(child);
                // With include, each child is descended into whether or not it matched.
                if (include) child.MatchChildren(dgt, tasks, include);
            }
        }
        public void MatchChildren2(MatchTaskDelegate dgt, List<Task> tasks, bool include = false) {
            // Tests this task before its children.
            if (dgt(this)) tasks.Add(this);
            this.MatchChildren(dgt, tasks, include);
        }
        public Task MatchChild(MatchTaskDelegate dgt, bool include = false)
        {
            for (int i = 0; i < this._children.Count; i++)
            {
                Task child = this._children[i];
                // Returns the first match in depth-first pre-order, or null.
                if (dgt(child)) return child;
                if (include)
                {
                    Task task = child.MatchChild(dgt, include);
                    if (task != null) return task;
                }
            }
            return null;
        }

        public Task TryGetTaskInChildren(string id)
        {
            MatchTaskDelegate dgt = delegate(Task task)
            {
                return id.Equals(task.ID);
            };

            // This task counts as a match too.
            if (dgt.Invoke(this)) return this;

            return this.MatchChild(dgt, true);
        }
        public Task GetTaskInChildren(string id)
        {
            Task task = this.TryGetTaskInChildren(id);
            if(task==null) throw new VALRELIOTaskException(TaskErrorCode.NOT_FOUND_CHILD_TASK, this.ID,id);
            return task;
        }

        public void GetChangedChildren(List<Task> tasks)
        {
            MatchTaskDelegate dgt = delegate(Task task)
            {

                return task.NeedSave;

            };
            this.MatchChildren(dgt, tasks, true);
        }
        #endregion
        #region getExecutors

        public List<TaskExecutor> GetPrevTaskCreators(string unit)
        {
            MatchTaskDelegate dgt = delegate(Task task)
            {
                // Matches on UnitCode, which must not be null on any task visited.
                return task.UnitCode.Equals(unit);
            };
            List<TaskExecutor> executors = new List<TaskExecutor>();
            List<Task> tasks = new List<Task>();
            this.MatchPrevTasks(tasks, dgt);
            // Only the first matching task's creator is returned; the list is empty when none
            // matches.
            if (tasks.Count > 0)
                executors.Add(tasks[0].GetCreator());
            return executors;
        }

        /// <summary>
        /// 取得先前的执行人
        /// </summary>
        /// <returns></returns>
        public List<TaskExecutor> GetPrevTaskExecutors(string unit, Boolean active=false)
        {
            MatchTaskDelegate dgt = delegate(Task task)
            {
                // For an empty unit, the predicate's executor test is not reached, because that
                // case takes the GetPrevUserTasks branch below.
                if (string.IsNullOrEmpty(unit))
                    return !string.IsNullOrEmpty(task.ExecutorFullID);
                return task.UnitCode.Equals(unit);
            };
            List<Task> tasks = new List<Task>();

            // Empty, "prev" and "null" all mean the previous user tasks, with the ancestor
            // fallback.
            if (string.IsNullOrEmpty(unit))
            {
                this.GetPrevUserTasks(tasks,false, true);
            }
            else if (unit.Equals("curr"))
            {
                // "curr" means this task's own executors.
                tasks.Add(this);
            }
            else if (unit.Equals("prev"))
            {
                this.GetPrevUserTasks(tasks, false, true);
            }
            else if (unit.Equals("null"))
            {
                this.GetPrevUserTasks(tasks, false, true);
            }
            else if (unit.Equals("root"))
            {
                // "root" means the user tasks that follow the start of the prev graph; GetRootTask
                // throws if it finds none.
                Task root = this.GetRootTask(true);
                root.GetNextUserTasks(tasks);
            }
            else
            {
                this.MatchPrevTasks(tasks, dgt);
            }

            List<TaskExecutor> executors = new List<TaskExecutor>();
            if (tasks.Count > 0)
            {
                // Only the first source task is used. active returns its Running executors;
                // otherwise GetExecutorTasks4 returns the terminator in preempt mode, or the
                // executors in sorted order.
                if (active) tasks[0].GetActiveExecutors3(executors);
                else tasks[0].GetExecutorTasks4(executors, null);
                
            }
            return executors;
        }

        /// <summary>
        /// 取得先前的终审人
        /// </summary>
        /// <returns></returns>
        public List<TaskExecutor> GetPrevTaskTerminators(string unit)
        {

            MatchTaskDelegate dgt = delegate(Task task)
            {
                if (string.IsNullOrEmpty(unit))
                    return !string.IsNullOrEmpty(task.TerminatorFullID);
                return task.UnitCode.Equals(unit);
            };
            List<Task> tasks = new List<Task>();
            // Same unit selection as GetPrevTaskExecutors, except that "curr" has no case here and
            // is matched as a unit code.
            if (string.IsNullOrEmpty(unit))
            {
                this.GetPrevUserTasks(tasks,false, true);
            }
            else if (unit.Equals("prev"))
            {
                this.GetPrevUserTasks(tasks, false, true);
            }
            else if (unit.Equals("null"))
            {
                this.GetPrevUserTasks(tasks, false, true);
            }
            else if (unit.Equals("root"))
            {
                Task root = this.GetRootTask(true);
                root.GetNextUserTasks(tasks);
            }
            else
            {
                this.MatchPrevTasks(tasks, dgt);
            }

            List<TaskExecutor> executors = new List<TaskExecutor>();
            // Terminators of the first source task, taken from itself and its direct children.
            if (tasks.Count > 0)
                tasks[0].GetTerminators(executors);
            return executors;
        }
        /// <summary>
        /// 取得先前的抄送人
        /// </summary>
        /// <returns></returns>
        public List<TaskExecutor> GetPrevTaskUrgers(string unit)
        {
            List<TaskExecutor> executors = new List<TaskExecutor>();

            MatchTaskDelegate dgt = delegate(Task task)
            {
                return task.UnitCode.Equals(unit);
            };

            List<Task> tasks = new List<Task>();

            // Matches predecessors by unit code and takes the urgers of the first task found.
            this.MatchPrevTasks(tasks, dgt);

            if (tasks.Count > 0)
                tasks[0].GetUrgers(executors);

            return executors;
        }
        public List<TaskExecutor> GetFlowCreator()
        {
            List<TaskExecutor> tes = new List<TaskExecutor>();
            // The top of the parent chain stands for the whole flow.
            Task root = this.GetRootFlowTask();
            tes.Add(root.GetCreator());
            return tes;
        }
        public List<TaskExecutor> GetFlowUrgers()
        {
            List<TaskExecutor> tes = new List<TaskExecutor>();

            Task root = this.GetRootFlowTask();

            root.GetUrgers(tes);

            return tes;
        }

        public List<TaskExecutor> GetActiveFlowExecutors() 
        {
            List<TaskExecutor> tes = new List<TaskExecutor>();

            Task root = this.GetRootFlowTask();

            // Executors of the root and its direct children whose tasks are Paused or Running.
            root.GetExecutors(tes, TaskStatus.Paused, TaskStatus.Running);

            return tes;
        }
        public List<TaskExecutor> GetFlowExecutors()
        {
            List<TaskExecutor> tes = new List<TaskExecutor>();

            Task root = this.GetRootFlowTask();

            // Executors and then terminators, both excluding Canceled and Recovered tasks; one
            // person can appear in both parts.
            root.GetExecutors2(tes, TaskStatus.Canceled, TaskStatus.Recovered);

            root.GetTerminators2(tes, TaskStatus.Canceled, TaskStatus.Recovered);

            return tes;
        }
        public List<TaskExecutor> GetFlowTerminators()
        {
            List<TaskExecutor> tes = new List<TaskExecutor>();
            Task root = this.GetRootFlowTask();
            root.GetTerminators2(tes, TaskStatus.Canceled, TaskStatus.Recovered);
            return tes;
        }
        #endregion
        public String NewTaskID()
        {
            // Uses the same sequence as DoInit, and each call consumes a value.
            return GSqlDataAccess.GetNextSequence("VALRELIO.Workflow.Tasks.T_WF_TASK").ToString();
        }
        private bool DoGetNewRunning2() {

            // Only a running task can be new-running, whether it is new, its status changed or its
            // executor changed.
            if (this.Status == TaskStatus.Running) {

                return (this.IsNew || this.StatusChanged) || this.ExecutorChanged;
            }
            return false;
        }
        private String DoGetNewRunning() {
            if (this.Status == TaskStatus.Running)
            {

                // "running" marks a task that just started or was reassigned while running.
                Boolean changed = (this.IsNew || this.StatusChanged) || this.ExecutorChanged;
                if (changed) return "running";
                return null;
            }
            else {
                // "end" marks a task whose status changed away from Running.
                if (this.StatusChanged) return "end";
                return null;
            }
        }
        public Boolean NewRunning
        {
            get
            {
                // False unless the last Reset recorded "running".
                if (String.IsNullOrEmpty(this._runningChange)) return false;
                return this._runningChange.Equals("running");
            }
        }
        public Boolean ToEnd
        {
            get
            {
                // Also requires the current status not to be Running, so a task that restarted
                // after Reset no longer reports ToEnd.
                if (this.Status == TaskStatus.Running) return false;
                if (String.IsNullOrEmpty(this._runningChange)) return false;
                return this._runningChange.Equals("end");
            }
        }
        /// <summary>
        /// 临时节点标志
        /// </summary>
        public Boolean Temp
        {
            get
            {
                return this._temp;
            }
            set
            {
                this._temp = value;
            }
        }
        public override void Reset()
        {
            // Runs before base.Reset so it sees the IsNew and change flags as they stand before
            // that call.
            this._runningChange = this.DoGetNewRunning();
            base.Reset();
        }
        public void Reset2()
        {
            MatchTaskDelegate dgt = delegate(Task task)
            {
                // Used only for its side effect: each direct child resets, and its own Reset2
                // reaches the next level, so the whole subtree is covered.
                task.Reset2();
                return false;
            };
            this.Reset();

            List<Task> tasks = new List<Task>();
            this.MatchChildren(dgt, tasks, false);
        }
        public void Reset3() { 
            this.Reset();
            // Resets and then forgets the recorded running change, so NewRunning and ToEnd both
            // read false.
            this._runningChange = null;
        }
        public void ClearOther() { 
            // Only this task's own side is cleared: the parent's _children and the neighbours'
            // link lists still hold this task, and the urgers are kept.
            this.Nexts.Clear();
            this.Prevs.Clear();
            this._parent = null;
            this._children.Clear();
           
            this.ClearProphets();
            this.ClearVariables();
            this.ClearTokens();
            this.ClearTips();
        }

    }
}
