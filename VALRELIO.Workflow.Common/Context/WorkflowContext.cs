/*
 * Stores values in a local dictionary. When inherit is true, a lookup walks up the parent chain
 * and the nearest context holding the key wins. The getters differ only in how they handle a miss:
 * GetString and GetBool return def for a missing or null value, TryGetT returns default(T), and
 * GetT throws. Set writes only to this context, so it can hide a parent's value but never changes
 * the parent.
 */
using System;
using System.Collections.Generic;

namespace VALRELIO.Workflow.Common.Context
{
    /// <summary>
    /// 上下文的实现，可以有上级上下文
    /// </summary>
    public class WorkflowContext : IContext
    {
        private WorkflowContext _parent;
        /// <summary>
        /// Uses the default comparer, so keys are case-sensitive and a null key throws
        /// ArgumentNullException.
        /// </summary>
        private Dictionary<string, object> _values = new Dictionary<string, object>();

        public WorkflowContext(WorkflowContext parent)
        {
            _parent = parent;
        }

        private bool DoTryGet(string key, bool inherit, out object value)
        {
            if (_values.TryGetValue(key, out value)) return true;
            // Passes true on recursion so the whole chain is searched. For example, if the parent
            // holds "a"=1 and the child holds "a"=2, a lookup on the child gives 2.
            if (inherit && _parent != null) return _parent.DoTryGet(key, true, out value);
            return false;
        }

        public string GetString(string key, string def, bool inherit)
        {
            object value;
            // A key set locally to null is found, so the search stops there and returns def even
            // if a parent holds a value.
            if (!DoTryGet(key, inherit, out value) || value == null) return def;
            return value.ToString();
        }

        public bool GetBool(string key, bool def, bool inherit)
        {
            object value;
            if (!DoTryGet(key, inherit, out value) || value == null) return def;
            // A string value is parsed: "True" and "false" work, while "yes" throws
            // FormatException.
            return Convert.ToBoolean(value);
        }

        public T TryGetT<T>(string key)
        {
            return TryGetT<T>(key, true);
        }

        public T TryGetT<T>(string key, bool inherit)
        {
            object value;
            // If a local value has the wrong type, TryGetT returns default(T) and does not fall
            // back to the parent's value, because DoTryGet has already stopped at the local one.
            if (DoTryGet(key, inherit, out value) && value is T) return (T)value;
            return default(T);
        }

        public T GetT<T>(string key, bool inherit)
        {
            object value;
            // Missing, null and wrong-typed values all throw, and the exception carries the key.
            if (!DoTryGet(key, inherit, out value) || !(value is T))
                throw new VALRELIOWorkflowException("000001$CONTEXT_VALUE_NOT_FOUND", key);
            return (T)value;
        }

        public void Set(string key, object value)
        {
            _values[key] = value;
        }
    }
}
