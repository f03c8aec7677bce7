/*
 * Holds the string error codes for task operations. Each code is a six-digit number and a symbolic
 * name joined by '$'.
 */
using VALRELIO.Runtime.DataService;

namespace VALRELIO.Workflow.Tasks
{
    public static class TaskErrorCode
    {
        /// <summary>
        /// 未发现对应的任务单位
        /// </summary>
        public const string NOT_FOUND_ORG = "000001$NOT_FOUND_ORG";
        public const string NOT_FOUND_DEPT = "000002$NOT_FOUND_DEPT";
        public const string NOT_FOUND_POS = "000003$NOT_FOUND_POS";

        public const string NOT_FOUND_ROOT_TASK = "000004$NOT_FOUND_ROOT_TASK";
        public const string NOT_FOUND_ROOT_USER_TASK = "000005$NOT_FOUND_ROOT_USER_TASK";
        public const string TASK_IN_ACTIVE = "000006$TASK_IN_ACTIVE";
        public const string NOT_FOUND_PREV_TASK = "000007$NOT_FOUND_PREV_TASK";
        public const string NOT_FOUND_CHILD_TASK = "000008$NOT_FOUND_CHILD_TASK";
        /// <summary>
        /// The numeric prefixes do not follow declaration order: this code is 000011 while the next
        /// is 000009. Compare codes by their full value.
        /// </summary>
        public const string NOT_FOUND_ADVANCE_ITEM = "000011$NOT_FOUND_ADVANCE_ITEM";
        public const string NOT_FOUND_ADVANCE_ITEM2 = "000009$NOT_FOUND_ADVANCE_ITEM2";
        public const string UNKNOW_PARAMETER_TYPE = "000010$UNKNOW_PARAMETER_TYPE";
        public const string TASK_EXECUTOR_MUST = "000012$TASK_EXECUTOR_MUST";

    }
}
