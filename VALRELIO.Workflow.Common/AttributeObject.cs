/*
 * Keeps an object's extensible attributes in a name-to-value dictionary. For each attribute
 * changed since the last Reset, it records the value that attribute had before its first change.
 * Every Set and Clear method goes through DoSetValue, which skips writes that change nothing,
 * removes on null and logs the old value once while ChangeLog is on; during deserialization the
 * _loading flag makes it ignore writes. Typed getters convert with the invariant culture, and the
 * complex helpers pack several escaped key=value pairs into one ';'-separated attribute. CloneTo
 * replaces the target's state, while CopyAttributeTo merges values through the target's own change
 * log.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;

using VALRELIO.Runtime.Serialization.Label;

namespace VALRELIO.Workflow.Common
{
    /// <summary>
    /// 扩展属性对象：以字段名（F_*）保存属性值，记录变化前的值
    /// </summary>
    [Serializable]
    public class AttributeObject
    {
        //-------------------------------------------
        private static List<string> _privateAttributes;
        //-------------------------------------------
        private Dictionary<string, object> _attributes = new Dictionary<string, object>();
        /// <summary>
        /// Maps a name to its value before the first change since the last Reset; a null value
        /// means the attribute did not exist then. Setting a value back to the original does not
        /// remove its entry, so Changed stays true.
        /// </summary>
        private Dictionary<string, object> _changedAttributes = new Dictionary<string, object>();
        private bool _isNew;
        /// <summary>
        /// When false, writes still update values but are not logged, so Changed does not see them.
        /// </summary>
        private bool _changeLog = true;
        [NonSerialized]
        private bool _loading;
        //-------------------------------------------
        public AttributeObject(bool init)
        {
            // With init true the object is new and DoInit runs while ChangeLog is already on, so
            // any attribute DoInit sets is logged as a change from null.
            _isNew = init;
            if (init) DoInit();
        }

        public static List<string> GetPrivateAttributes()
        {
            // The list is built once and shared by all instances. It is returned without a copy,
            // so adding to it widens the private set for every object.
            if (_privateAttributes == null)
            {
                _privateAttributes = new List<string>();
                _privateAttributes.Add("F_ID");
            }
            return _privateAttributes;
        }
        //-------------------------------------------
        protected virtual List<string> DoGetPrivateAttributes()
        {
            // Override this to widen the set of attributes that CopyAttributeTo skips and
            // ClearPrivtateAttributes clears.
            return GetPrivateAttributes();
        }

        protected virtual void DoInit()
        {
        }

        protected virtual bool DoGetChanged()
        {
            return _changedAttributes.Count > 0;
        }

        /// <summary>
        /// 保存后复位：不再是新对象，清除变化记录
        /// </summary>
        public virtual void Reset()
        {
            // Call this once the state is persisted: the current values become the new baseline
            // for ChangedAttributes.
            _changedAttributes.Clear();
            _isNew = false;
        }
        //-------------------------------------------
        #region state

        [SerializerIgnore]
        public bool Changed
        {
            get { return DoGetChanged(); }
        }

        [SerializerIgnore]
        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }

        [SerializerIgnore]
        public bool ChangeLog
        {
            get { return _changeLog; }
            set { _changeLog = value; }
        }

        /// <summary>
        /// Returns the live dictionary, so writes made through it bypass the change log.
        /// </summary>
        public IDictionary<string, object> Attributes
        {
            get { return _attributes; }
        }

        /// <summary>
        /// 变化的属性，值为变化前的值
        /// </summary>
        [SerializerIgnore]
        public IDictionary<string, object> ChangedAttributes
        {
            get { return _changedAttributes; }
        }

        //反序列化时属性表按原样读入，不经过属性的设置方法
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            _loading = true;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            _loading = false;
        }
        #endregion
        //-------------------------------------------
        #region attributes

        private void DoSetValue(string name, object value)
        {
            if (_loading) return;
            object old;
            // When the attribute is missing, old stays null, so the log records that it did not
            // exist.
            bool have = _attributes.TryGetValue(name, out old);
            if (value == null)
            {
                if (!have) return;
                _attributes.Remove(name);
            }
            else
            {
                // A no-op write is detected with the new value's Equals. So an int 5 written over
                // a stored long 5 still counts as a change.
                if (have && value.Equals(old)) return;
                _attributes[name] = value;
            }
            // Only the first change per name is logged; e.g. changing A to B and then to C leaves
            // A in the log.
            if (_changeLog && !_changedAttributes.ContainsKey(name)) _changedAttributes.Add(name, old);
        }

        public bool ContainsKey(string name)
        {
            return _attributes.ContainsKey(name);
        }

        public void ClearAttribute(string name)
        {
            DoSetValue(name, null);
        }

        public object GetAttributeObject(string name)
        {
            object value;
            if (_attributes.TryGetValue(name, out value)) return value;
            return null;
        }

        public void SetAttributeObject(string name, object value)
        {
            DoSetValue(name, value);
        }

        public string GetStringAttribute(string name, string def = null)
        {
            object value = GetAttributeObject(name);
            if (value == null) return def;
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public string GetOldStringAttribute(string name)
        {
            object value;
            // With no logged change the old value is the current one; a logged null means the
            // attribute did not exist before.
            if (!_changedAttributes.TryGetValue(name, out value)) return GetStringAttribute(name);
            if (value == null) return null;
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public void SetStringAttribute(string name, string value)
        {
            DoSetValue(name, value);
        }

        /// <summary>
        /// 超过长度的部分截去
        /// </summary>
        public void SetStringAttribute2(string name, string value, int length)
        {
            if (value != null && value.Length > length) value = value.Substring(0, length);
            DoSetValue(name, value);
        }

        /// <summary>
        /// 以分号分隔的名称列表，超过长度时截到最后一个完整的名称
        /// </summary>
        public void SetStringAttribute3(string name, string value, int length)
        {
            if (value != null && value.Length > length)
            {
                // One extra character is kept so that a ';' right after the limit still gives a
                // clean cut. Example: "ab;cd;ef" with length 5 takes "ab;cd;" and stores "ab;cd";
                // with length 4 it stores "ab". If there is no ';' after position 0, the value is
                // cut hard at length.
                value = value.Substring(0, length + 1);
                int a = value.LastIndexOf(';');
                value = value.Substring(0, a > 0 ? a : length);
            }
            DoSetValue(name, value);
        }

        public int GetIntAttribute(string name, int def)
        {
            object value = GetAttributeObject(name);
            if (value == null) return def;
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public void SetIntAttribute(string name, int value, int def)
        {
            // Storing the default removes the attribute, so a GetIntAttribute call with the same
            // default reads the value back.
            if (value == def) DoSetValue(name, null);
            else DoSetValue(name, value);
        }

        public DateTime GetDateTimeAttribute(string name)
        {
            object value = GetAttributeObject(name);
            if (value == null) return DateTime.MinValue;
            return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
        }

        public void SetDateTimeAttribute(string name, DateTime value)
        {
            DoSetValue(name, value);
        }

        public TimeSpan GetTimeSpanAttribute(string name)
        {
            object value = GetAttributeObject(name);
            if (value == null) return TimeSpan.Zero;
            if (value is TimeSpan) return (TimeSpan)value;
            return TimeSpan.Parse(value.ToString(), CultureInfo.InvariantCulture);
        }

        public void SetTimeSpanAttribute(string name, TimeSpan value)
        {
            DoSetValue(name, value);
        }
        #endregion
        //-------------------------------------------
        #region complex attributes: one field holds "key=value;key=value"

        private Dictionary<string, string> DoGetComplex(string field)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            string text = GetStringAttribute(field);
            if (string.IsNullOrEmpty(text)) return values;
            // Each item is split at its first '='. Items without '=' or with an empty key are
            // skipped, and a repeated key keeps its last value. Values are unescaped, so "a=1%3B2"
            // gives a the value "1;2".
            string[] items = text.Split(';');
            for (int i = 0; i < items.Length; i++)
            {
                int a = items[i].IndexOf('=');
                if (a <= 0) continue;
                values[items[i].Substring(0, a)] = Uri.UnescapeDataString(items[i].Substring(a + 1));
            }
            return values;
        }

        private void DoSetComplex(string field, Dictionary<string, string> values)
        {
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, string> kv in values)
            {
                if (text.Length > 0) text.Append(';');
                // Values are escaped so that ';' and '=' inside them cannot break the format. Keys
                // are written as they are, so a key must not contain either character.
                text.Append(kv.Key).Append('=').Append(Uri.EscapeDataString(kv.Value));
            }
            // An empty map clears the whole field rather than storing an empty string.
            DoSetValue(field, text.Length == 0 ? null : text.ToString());
        }

        public string GetStringComplexAttribute(string field, string key, string def = null)
        {
            string value;
            if (DoGetComplex(field).TryGetValue(key, out value)) return value;
            return def;
        }

        public void SetStringComplexAttribute(string field, string key, string value, string def = null)
        {
            Dictionary<string, string> values = DoGetComplex(field);
            // Setting the default or null removes the key, so the stored text holds only values
            // that differ from the default. For example, SetBoolComplexAttribute(f, "x", false)
            // stores nothing for x.
            if (value == null || value == def) values.Remove(key);
            else values[key] = value;
            // The whole field is rewritten, so the change log keeps the field's full previous
            // text, not the old value of this key alone.
            DoSetComplex(field, values);
        }

        public bool GetBoolComplexAttribute(string field, string key, bool def = false)
        {
            string value = GetStringComplexAttribute(field, key);
            if (string.IsNullOrEmpty(value)) return def;
            // Only "1" reads as true; any other non-empty text reads as false.
            return value == "1";
        }

        public void SetBoolComplexAttribute(string field, string key, bool value, bool def = false)
        {
            SetStringComplexAttribute(field, key, value ? "1" : "0", def ? "1" : "0");
        }

        public int GetIntComplexAttribute(string field, string key, int def)
        {
            string value = GetStringComplexAttribute(field, key);
            if (string.IsNullOrEmpty(value)) return def;
            return int.Parse(value, CultureInfo.InvariantCulture);
        }

        public void SetIntComplexAttribute(string field, string key, int value, int def)
        {
            SetStringComplexAttribute(field, key, value.ToString(CultureInfo.InvariantCulture), def.ToString(CultureInfo.InvariantCulture));
        }
        #endregion
        //-------------------------------------------
        #region copy

        /// <summary>
        /// 克隆：目标的属性、变化记录和新对象标志与本对象相同（排除的属性保留目标自己的值）
        /// </summary>
        public void CloneTo(AttributeObject target)
        {
            CloneTo(target, new string[0]);
        }

        public void CloneTo(AttributeObject target, string[] excludedKeys)
        {
            List<string> excluded = new List<string>(excludedKeys);
            // Keys are copied to a list first because a dictionary cannot be changed while it is
            // enumerated. Excluded keys keep the target's own values and log entries.
            foreach (string key in new List<string>(target._attributes.Keys))
                if (!excluded.Contains(key)) target._attributes.Remove(key);
            foreach (string key in new List<string>(target._changedAttributes.Keys))
                if (!excluded.Contains(key)) target._changedAttributes.Remove(key);
            foreach (KeyValuePair<string, object> kv in _attributes)
                if (!excluded.Contains(kv.Key)) target._attributes[kv.Key] = kv.Value;
            foreach (KeyValuePair<string, object> kv in _changedAttributes)
                if (!excluded.Contains(kv.Key)) target._changedAttributes[kv.Key] = kv.Value;
            target._isNew = _isNew;
        }

        /// <summary>
        /// 把属性复制到目标（目标保留自己的 F_ID）
        /// </summary>
        /// <param name="target">目标</param>
        /// <param name="includePrivate">是否包括私有属性</param>
        /// <param name="overwrite">是否覆盖目标已有的属性</param>
        public void CopyAttributeTo(AttributeObject target, bool includePrivate = false, bool overwrite = true)
        {
            List<string> privates = DoGetPrivateAttributes();
            foreach (KeyValuePair<string, object> kv in _attributes)
            {
                // F_ID is skipped even when includePrivate is true, so the target keeps its own
                // identity.
                if (kv.Key == "F_ID") continue;
                if (!includePrivate && privates.Contains(kv.Key)) continue;
                if (!overwrite && target._attributes.ContainsKey(kv.Key)) continue;
                // Goes through the target's DoSetValue, so the target logs the copied values while
                // its ChangeLog is on, and skips values it already holds.
                target.DoSetValue(kv.Key, kv.Value);
            }
        }

        public void ClearPrivtateAttributes()
        {
            // Each private attribute is cleared through DoSetValue, so its removal is logged like
            // any other change.
            List<string> privates = DoGetPrivateAttributes();
            for (int i = 0; i < privates.Count; i++)
                ClearAttribute(privates[i]);
        }
        #endregion
    }
}
