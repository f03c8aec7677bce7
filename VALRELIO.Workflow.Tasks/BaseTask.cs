/*
 * Wraps a workflow task as a set of named attributes: each public property reads or writes one F_
 * key through the inherited attribute helpers, converting enums, ints and dates on the way. Many
 * settings are packed as sub-keys inside the composite F_EXECUTION_MODE and F_EXECUTION_MODE2
 * attributes, and the Have* flags tell an unset sub-key apart from the fallback value its getter
 * reports. ProcessFCode, UnitFCode and the mode checks are computed from the stored values.
 * Setting Status goes through DoSetStatus, which also sets or clears the start and end times. A
 * static list, built once, extends the base private-attribute names with this type's link, time,
 * remark, result and status keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VALRELIO.Workflow.Orgs;
using VALRELIO.Workflow.Common;
using VALRELIO.Runtime.Serialization.Label;

namespace VALRELIO.Workflow.Tasks
{
    /// <summary>
    /// 任务类
    /// </summary>
    [Serializable]
    public class BaseTask : TaskAttributeObject
    {
        //-------------------------------------------
        private static List<string> _privateAttributes;
        //-------------------------------------------

        static BaseTask()
        {
            // Calling the getter here builds and caches the private-attribute list when the type
            // is first used. The returned list is not used, so the if body stays empty.
            if (BaseTask.GetPrivateAttributes() == null)
            {
            }

        }
        //-------------------------------------------
        public BaseTask(bool init = true)
            : base(init)
        {
        }

        private Dictionary<string, object> _executeMode = new Dictionary<string,object>();

        /// <summary>
        /// Returns the one shared list instance, not a copy, so any change a caller makes to it is
        /// seen by every later call.
        /// </summary>
        public static List<string> GetPrivateAttributes()
        {
            // The list is built only once: the base names come first and the eight keys added here
            // follow, so the base ordering is kept.
            if (_privateAttributes == null)
            {
                _privateAttributes = new List<string>();
                _privateAttributes.AddRange(TaskAttributeObject.GetPrivateAttributes());
                _privateAttributes.Add("F_PREV_ID");
                _privateAttributes.Add("F_NEXT_ID");
                _privateAttributes.Add("F_PARENT_ID");
                _privateAttributes.Add("F_START_TIME");
                _privateAttributes.Add("F_LIMIT_TIME");
                _privateAttributes.Add("F_REMARK");
                _privateAttributes.Add("F_RESULT");
                _privateAttributes.Add("F_STATUS");
            }
            return _privateAttributes;
        }
        //-------------------------------------------
        protected override List<string> DoGetPrivateAttributes()
        {
            // Sends instance-level lookups to the static cache, so each BaseTask reports the
            // extended list rather than the TaskAttributeObject one.
            return GetPrivateAttributes();
        }
        //-------------------------------------------

        #region public interface methods

        /// <summary>
        /// F_ID
        /// </summary>
        public string ID
        {
            get { return this.GetStringAttribute("F_ID"); }
            // Most plain properties follow this pattern: the getter and setter go straight to the
            // attribute store under the F_ key named in the summary.
            set { this.SetStringAttribute("F_ID", value); }
        }
        /// <summary>
        /// F_PARENT_ID
        /// </summary>
        public string ParentID
        {
            get { return this.GetStringAttribute("F_PARENT_ID"); }
            set { this.SetStringAttribute("F_PARENT_ID", value); }
        }
        /// <summary>
        /// F_PREV_ID
        /// </summary>
        public string PrevID
        {
            get { return this.GetStringAttribute("F_PREV_ID"); }
            set { this.SetStringAttribute("F_PREV_ID", value); }
        }
        /// <summary>
        /// F_NEXT_ID
        /// </summary>
        public string NextID
        {
            get { return this.GetStringAttribute("F_NEXT_ID"); }
            set { this.SetStringAttribute("F_NEXT_ID", value); }
        }

        /// <summary>
        /// F_FLOW_ID
        /// </summary>
        public string FlowID
        {
            get { return this.GetStringAttribute("F_FLOW_ID"); }
            set { this.SetStringAttribute("F_FLOW_ID", value); }
        }
        /// <summary>
        /// F_NAME
        /// </summary>
        public string Name
        {
            get { return this.GetStringAttribute("F_NAME"); }
            set { this.SetStringAttribute2("F_NAME", value, 64); }
        }
        /// <summary>
        /// F_NAME
        /// </summary>
        public string Topics
        {
            // Topics reads and writes the same F_NAME key as Name, so the two are aliases and
            // setting one changes the other.
            get { return this.GetStringAttribute("F_NAME"); }
            set { this.SetStringAttribute2("F_NAME", value, 64); }
        }
        /// <summary>
        /// F_CONTENT
        /// </summary>
        public string Content
        {
            get { return this.GetStringAttribute("F_CONTENT"); }
            set { this.SetStringAttribute("F_CONTENT", value); }
        }
        /// <summary>
        /// F_TYPE
        /// </summary>
        public TaskType Type
        {
            // A missing F_TYPE falls back to the name of TaskType.Task. Enum.Parse ignores case,
            // so "task" and "Task" both parse, but a stored name that matches no member throws
            // ArgumentException.
            get { return (TaskType)Enum.Parse(typeof(TaskType), this.GetStringAttribute("F_TYPE", TaskType.Task.ToString()), true); }
            set { this.SetStringAttribute("F_TYPE", value.ToString()); }
        }
        /// <summary>
        /// F_KIND
        /// </summary>
        public TaskKind Kind
        {
            // Follows the same rules as Type: it falls back to TaskKind.Task and parses without
            // regard to case.
            get { return (TaskKind)Enum.Parse(typeof(TaskKind), this.GetStringAttribute("F_KIND", TaskKind.Task.ToString()), true); }
            set { this.SetStringAttribute("F_KIND", value.ToString()); }
        }
        /// <summary>
        /// F_MESSAGE_KIND
        /// </summary>
        public MessageKind MessageKind
        {
            // Falls back to MessageKind.Task when F_MESSAGE_KIND is unset and parses without
            // regard to case.
            get { return (MessageKind)Enum.Parse(typeof(MessageKind), this.GetStringAttribute("F_MESSAGE_KIND", MessageKind.Task.ToString()), true); }
            set { this.SetStringAttribute("F_MESSAGE_KIND", value.ToString()); }
        }

        /// <summary>
        /// F_PROCESS_CODE
        /// </summary>
        public string ProcessCode
        {
            get { return this.GetStringAttribute("F_PROCESS_CODE"); }
            set { this.SetStringAttribute("F_PROCESS_CODE", value); }
        }
        /// <summary>
        /// F_PROCESS_VERSION
        /// </summary>
        public int ProcessVersion
        {
            // Reads 0 when F_PROCESS_VERSION is unset, and the setter passes 0 as its default.
            get { return this.GetIntAttribute("F_PROCESS_VERSION", 0); }
            set { this.SetIntAttribute("F_PROCESS_VERSION", value, 0); }
        }
        [SerializerIgnore]
        public string ProcessFCode
        {
            get
            {
                // Example: ProcessCode "P1" with ProcessVersion 3 gives "P1.3". An empty or
                // missing code gives null, whatever the version.
                if (string.IsNullOrEmpty(ProcessCode)) return null;
                return ProcessCode + "." + ProcessVersion.ToString();
            }
        }
        /// <summary>
        /// F_PROCESS_NAME
        /// </summary>
        public string ProcessName
        {
            get { return this.GetStringAttribute("F_PROCESS_NAME"); }
            set { this.SetStringAttribute("F_PROCESS_NAME", value); }
        }
        /// <summary>
        /// F_UNIT_CODE
        /// </summary>
        public string UnitCode
        {
            get { return this.GetStringAttribute("F_UNIT_CODE"); }
            set { this.SetStringAttribute("F_UNIT_CODE", value); }
        }
        [SerializerIgnore]
        public string UnitFCode
        {
            get
            {
                // Example: ProcessCode "P1" with UnitCode "U2" gives "P1.U2". With no unit code
                // the result is just "P1", or null when both are empty. A unit code with no
                // process code gives ".U2", because concatenating null yields an empty string.
                if (string.IsNullOrEmpty(UnitCode))
                {
                    if (string.IsNullOrEmpty(ProcessCode)) return null;

                    return ProcessCode;
                }

                return ProcessCode + "." + UnitCode;
            }
        }

        /// <summary>
        /// F_UNIT_NAME
        /// </summary>
        public string UnitName
        {
            get { return this.GetStringAttribute("F_UNIT_NAME"); }
            set { this.SetStringAttribute("F_UNIT_NAME", value); }
        }
        /// <summary>
        /// F_UNIT_TYPE
        /// </summary>
        public string UnitType
        {
            get { return this.GetStringAttribute("F_UNIT_TYPE"); }
            set { this.SetStringAttribute("F_UNIT_TYPE", value); }
        }

        /// <summary>
        /// F_KEY1
        /// </summary>
        public string Key1
        {
            get { return this.GetStringAttribute("F_KEY1"); }
            set { this.SetStringAttribute("F_KEY1", value); }
        }
        /// <summary>
        /// F_DATA1
        /// </summary>
        public string Data1
        {
            get { return this.GetStringAttribute("F_DATA1"); }
            set { this.SetStringAttribute("F_DATA1", value); }
        }
        /// <summary>
        /// F_KEY2
        /// </summary>
        public string Key2
        {
            get { return this.GetStringAttribute("F_KEY2"); }
            set { this.SetStringAttribute("F_KEY2", value); }
        }
        /// <summary>
        /// F_DATA2
        /// </summary>
        public string Data2
        {
            get { return this.GetStringAttribute("F_DATA2"); }
            set { this.SetStringAttribute("F_DATA2", value); }
        }

        /// <summary>
        /// F_START_TIME
        /// </summary>
        public DateTime StartTime
        {
            get { return this.GetDateTimeAttribute("F_START_TIME"); }
            set { this.SetDateTimeAttribute("F_START_TIME", value); }
        }

        /// <summary>
        /// F_LIMIT_TIME
        /// </summary>
        public bool HaveLimitTime
        {
            // Tests whether the key is present, not what it holds. Check it before reading
            // LimitTime to tell an unset limit from a real one.
            get { return this.ContainsKey("F_LIMIT_TIME"); }
        }
        /// <summary>
        /// F_LIMIT_TIME
        /// </summary>
        public DateTime LimitTime
        {
            get { return this.GetDateTimeAttribute("F_LIMIT_TIME"); }
            set { this.SetDateTimeAttribute("F_LIMIT_TIME", value); }
        }

        /// <summary>
        /// F_STATUS
        /// </summary>
        public TaskStatus Status
        {
            // An unset status reads as Running through the "running" fallback and the
            // case-insensitive parse. The setter goes through DoSetStatus so the time stamps stay
            // in step with the status.
            get { return (TaskStatus)Enum.Parse(typeof(TaskStatus), this.GetStringAttribute("F_STATUS", "running"), true); }
            set { DoSetStatus(value); }
        }
        [SerializerIgnore]
        public bool StatusChanged
        {
            // Reads the base ChangedAttributes record instead of comparing values, so it reports
            // whatever that record holds for F_STATUS.
            get { return this.ChangedAttributes.ContainsKey("F_STATUS"); }
        }

        /// <summary>
        /// F_PRIORITY
        /// </summary>
        public int Priority
        {
            get { return this.GetIntAttribute("F_PRIORITY", 0); }
            set { this.SetIntAttribute("F_PRIORITY", value, 0); }
        }
        /// <summary>
        /// F_IMPORTANT
        /// </summary>
        public int Important
        {
            get { return this.GetIntAttribute("F_IMPORTANT", 0); }
            set { this.SetIntAttribute("F_IMPORTANT", value, 0); }
        }

        [SerializerIgnore]
        public bool HaveExecutionMode
        {
            // Uses an empty fallback for the em sub-key, so this is true only when a value was
            // stored. ExecutionMode, by contrast, falls back to "preempt".
            get { return this.GetStringComplexAttribute("F_EXECUTION_MODE", "em", "") != ""; }
        }
        [SerializerIgnore]
        public bool ExecutionModeInPreempt
        {
            // ExecutionMode falls back to "preempt", so this is true when nothing is stored. The
            // comparison is case-sensitive.
            get { return this.ExecutionMode.Equals("preempt"); }
        }
        [SerializerIgnore]
        public bool ExecutionModeInSerial
        {
            get { return this.ExecutionMode.Equals("serial"); }
        }
        /// <summary>
        /// 运行模式方式
        /// allow: 允许（默认）
        /// preempt: 抢占式, 由于共识关系可以抢占正常流程
        /// serial: 串行（有序的共识）
        /// </summary>
        public string ExecutionMode
        {
            // The em, am, at, bt, crv, pm, fr, oa and ta sub-keys all share the single
            // F_EXECUTION_MODE attribute and are told apart only by their sub-key names. Here
            // "preempt" is both the read fallback and the default passed to the setter.
            get { return this.GetStringComplexAttribute("F_EXECUTION_MODE", "em", "preempt"); }
            set { this.SetStringComplexAttribute("F_EXECUTION_MODE", "em", value, "preempt"); }
        }

        [SerializerIgnore]
        public bool HaveAdvanceMode
        {
            // Uses an empty fallback, so an unset am sub-key reads as false.
            get { return this.GetStringComplexAttribute("F_EXECUTION_MODE", "am", "") != ""; }
        }
        /// <summary>
        /// 提前回推方式
        /// default：回推缺省处理者
        /// enabled, 统一已经处理过的任务为完成（先回推后完成）
        /// disabled, 强行中断未处理或处理中的任务（先中断后回推）
        /// done, 完成未处理或未完成的任务（先完成后回推）
        /// </summary>
        public string AdvanceMode
        {
            // Unlike most getters here, this one passes no fallback, while the setter passes an
            // empty default.
            get { return this.GetStringComplexAttribute("F_EXECUTION_MODE", "am"); }
            set { this.SetStringComplexAttribute("F_EXECUTION_MODE", "am", value, ""); }
        }

        [SerializerIgnore]
        public bool AdvanceToDefault
        {
            get
            {
                // Example: with AdvanceMode empty and AdvanceTo "x" this is false, and with both
                // empty it is true. Any non-empty AdvanceMode makes it true whatever AdvanceTo
                // holds.
                if (string.IsNullOrEmpty(AdvanceMode)) return string.IsNullOrEmpty(AdvanceTo);
                return true;
            }
            set
            {
                // Setting true keeps an existing mode and writes "default" only when none is set.
                // Setting false clears AdvanceMode but leaves AdvanceTo alone, so the getter still
                // returns true afterwards if AdvanceTo is empty.
                if (value)
                {
                    if (string.IsNullOrEmpty(AdvanceMode)) AdvanceMode = "default";
                }
                else
                {
                    AdvanceMode = "";
                }
            }
        }
        [SerializerIgnore]
        public bool CanAdvanceToDefault
        {
            get
            {
                return AdvanceToDefault;
            }
        }

        /// <summary>
        /// 提前回推指定处理者，填写指定处理人（如：&（sys）admin_admin）
        /// </summary>
        public string AdvanceTo
        {
            // Uses an empty fallback, so a missing at sub-key reads as an empty string, which
            // CanAdvanceTo and AdvanceToDefault treat as having no target.
            get { return this.GetStringComplexAttribute("F_EXECUTION_MODE", "at", ""); }
            set { this.SetStringComplexAttribute("F_EXECUTION_MODE", "at", value, ""); }
        }
        [SerializerIgnore]
        public bool CanAdvanceTo
        {
            get
            {
                // True as soon as AdvanceTo holds any non-empty text. The value itself is not
                // checked here.
                return !string.IsNullOrEmpty(AdvanceTo);
            }
        }

        /// <summary>
        /// 默认处理结果代码,以空格分隔
        /// </summary>
        public string DefaultResult
        {
            // DefaultResult, DefaultRemark and TipsMode are kept in the second composite
            // attribute, F_EXECUTION_MODE2, apart from the other mode settings.
            get { return this.GetStringComplexAttribute("F_EXECUTION_MODE2", "drt"); }
            set { this.SetStringComplexAttribute("F_EXECUTION_MODE2", "drt", value); }
        }
        /// <summary>
        /// 默认处理说明
        /// </summary>
        public string DefaultRemark
        {
            get { return this.GetStringComplexAttribute("F_EXECUTION_MODE2", "drk"); }
            set { this.SetStringComplexAttribute("F_EXECUTION_MODE2", "drk", value); }
        }
        /// <summary>
        /// 提示方式
        /// direct：没有退回选择或暂存选择
        /// </summary>
        public string TipsMode
        {
            get { return this.GetStringComplexAttribute("F_EXECUTION_MODE2", "tm"); }
            set { this.SetStringComplexAttribute("F_EXECUTION_MODE2", "tm", value); }
        }
        /// <summary>
        /// 退回选择值
        /// </summary>
        public string BackTo
        {
            // BackTo is stored in F_EXECUTION_MODE under bt, next to the crv flag that CanRecover
            // reads.
            get { return this.GetStringComplexAttribute("F_EXECUTION_MODE", "bt"); }
            set { this.SetStringComplexAttribute("F_EXECUTION_MODE", "bt", value); }
        }
        /// <summary>
        /// 基于退回选择值：是否提供被退回节点的恢复功能
        /// 可恢复（可以恢复任务已处理状态）
        /// 不可恢复（取消目标节点及流经的所有节点）
        /// </summary>
        public bool CanRecover
        {
            // Reads true when the crv sub-key is unset.
            get { return this.GetBoolComplexAttribute("F_EXECUTION_MODE", "crv", true); }
            set { this.SetBoolComplexAttribute("F_EXECUTION_MODE", "crv", value, true); }
        }

        [SerializerIgnore]
        public bool HavePreemptMode
        {
            // The empty fallback lets this tell an unset pm from the "open" value that PreemptMode
            // reports by default.
            get { return this.GetStringComplexAttribute("F_EXECUTION_MODE", "pm", "") != ""; }
        }
        [SerializerIgnore]
        public bool PreemptModeInOpen
        {
            // True when pm is unset, because PreemptMode falls back to "open". The comparison is
            // case-sensitive.
            get { return this.PreemptMode.Equals("open"); }
        }
        /// <summary>
        /// 开放模式值
        /// close：关闭抢占判定
        /// open: 允许本节点抢占其它节点
        /// broadcast: 只有广播类节点可以抢占其它节点
        /// only:  不允许其它节点抢占该节点
        /// onnone: 不允许其它任何节点抢占该节点
        /// </summary>
        public string PreemptMode
        {
            get { return this.GetStringComplexAttribute("F_EXECUTION_MODE", "pm", "open"); }
            set { this.SetStringComplexAttribute("F_EXECUTION_MODE", "pm", value, "open"); }
        }

        /// <summary>
        /// 基于开放策略：提示窗口结束率（默认100%:结束）
        /// </summary>
        public int FinishRage
        {
            // Reads 100 when the fr sub-key is unset.
            get { return this.GetIntComplexAttribute("F_EXECUTION_MODE", "fr", 100); }
            set { this.SetIntComplexAttribute("F_EXECUTION_MODE", "fr", value, 100); }
        }
        /// <summary>
        /// 基于开放策略：打开提示窗口动作
        /// </summary>
        public string OpenAction
        {
            get { return this.GetStringComplexAttribute("F_EXECUTION_MODE", "oa"); }
            set { this.SetStringComplexAttribute("F_EXECUTION_MODE", "oa", value, ""); }
        }
        /// <summary>
        /// 基于开放策略：超时处理动作
        /// </summary>
        public string TimeoutAction
        {
            get { return this.GetStringComplexAttribute("F_EXECUTION_MODE", "ta"); }
            set { this.SetStringComplexAttribute("F_EXECUTION_MODE", "ta", value, ""); }
        }
        //-------------------------------------------
        public virtual void SetTrigger(TriggerJsonObject[] objs)
        {
            // The same array is serialized twice, with true for Trigger and false for Hotkey, so
            // both fields are refreshed from one input. A null array throws in ToArray before
            // either field is written.
            this.Trigger = TriggerJsonObject.SaveToString(objs.ToArray(), true);
            this.Hotkey = TriggerJsonObject.SaveToString(objs.ToArray(), false);
        }
        public TriggerJsonObject[] GetTrigger()
        {
            // Returns null, not an empty array, when no trigger text is stored.
            if (string.IsNullOrEmpty(Trigger)) return null;
            return TriggerJsonObject.LoadFromString(Trigger);
        }
        /// <summary>
        /// F_TRIGGER
        /// </summary>
        public string Trigger
        {
            get { return this.GetStringAttribute("F_TRIGGER"); }
            set { this.SetStringAttribute("F_TRIGGER", value); }
        }

        public string Hotkey
        {
            get { return this.GetStringAttribute("F_HOTKEY"); }
            set { this.SetStringAttribute("F_HOTKEY", value); }
        }

        /// <summary>
        /// F_URL
        /// </summary>
        public string URL
        {
            get { return this.GetStringAttribute("F_URL"); }
            set { this.SetStringAttribute("F_URL", value); }
        }
        public string URLContent
        {
            get { return this.GetStringAttribute("F_URL_CONTENT"); }
            set { this.SetStringAttribute("F_URL_CONTENT", value); }
        }
        /// <summary>
        /// F_URL_TEMPLATE
        /// </summary>
        public string URLTemplate
        {
            get { return this.GetStringAttribute("F_URL_TEMPLATE"); }
            set { this.SetStringAttribute("F_URL_TEMPLATE", value); }
        }
        /// <summary>
        /// F_URL_TCONTENT
        /// </summary>
        public string URLTemplateContent
        {
            get { return this.GetStringAttribute("F_URL_TCONTENT"); }
            set { this.SetStringAttribute("F_URL_TCONTENT", value); }
        }
        //-------------------------------------------
        /// <summary>
        /// F_RESULT
        /// </summary>
        public string Result
        {
            get { return this.GetStringAttribute("F_RESULT"); }
            set { this.SetStringAttribute2("F_RESULT", value, 16); }
        }

        /// <summary>
        /// F_REMARK
        /// </summary>
        public string Remark
        {
            get { return this.GetStringAttribute("F_REMARK"); }
            set { this.SetStringAttribute("F_REMARK", value); }
        }
        //-------------------------------------------
        #endregion
        //-------------------------------------------
        protected virtual void DoSetStatus(TaskStatus value)
        {
            // The change flag is computed before F_STATUS is written, so it compares against the
            // previous value. A missing previous status counts as a change.
            string status = value.ToString();
            bool changed = (this.GetStringAttribute("F_STATUS") == null) || this.GetStringAttribute("F_STATUS") != status;

            this.SetStringAttribute("F_STATUS", status);

            // Standby and Paused clear the start time, and Waiting clears the end time. Every
            // other status is treated as an end state.
            switch (value)
            {
                case TaskStatus.Standby: //待签收
                    this.ClearAttribute("F_START_TIME");
                    break;
                case TaskStatus.Running: //已签收
                    // This branch does not check changed, so every assignment of Running, even a
                    // repeated one, overwrites the start time with the local clock.
                    this.StartTime = DateTime.Now;
                    break;
                case TaskStatus.Paused: //已暂停
                    this.ClearAttribute("F_START_TIME");
                    break;
                case TaskStatus.Waiting: //Waiting
                    this.ClearAttribute("F_END_TIME");
                    break;
                default:
                    // The end time is stamped only when the status actually changed, so setting
                    // the same end status again keeps the first end time.
                    if (changed) this.SetDateTimeAttribute("F_END_TIME", DateTime.Now); //结束状态
                    break;
            }
        }
    }
}
