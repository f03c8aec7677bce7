/*
 * Adds no behavior of its own to AttributeObject: it passes construction through and returns the
 * base private-attribute list, which BaseTask then extends.
 */
using System;
using System.Collections.Generic;

using VALRELIO.Workflow.Orgs;
using VALRELIO.Workflow.Common;

namespace VALRELIO.Workflow.Tasks
{
    /// <summary>
    /// 扩展属性类
    /// </summary>
    [Serializable]
    public class TaskAttributeObject : AttributeObject
    {
        public TaskAttributeObject(bool init = true)
            : base(init)
        {
        }

        public static List<string> GetPrivateAttributes()
        {
            return AttributeObject.GetPrivateAttributes();
        }
    }
}
