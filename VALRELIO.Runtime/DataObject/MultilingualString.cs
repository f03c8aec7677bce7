/*
 * Small value classes: per-culture strings, dictionary entries and comma-joined lists of them, and
 * '|'-separated string lists. Each defines equality by content, so instances with the same data
 * compare and hash equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRELIO.Runtime.DataObject
{
    /// <summary>
    /// 多语言字符串：每个语言版本（如 zh_CN）一个值
    /// </summary>
    [Serializable]
    public class MultilingualString
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void SetValue(string value, string cultureKey)
        {
            // Setting a culture again replaces its value; a null culture key throws
            // ArgumentNullException.
            _values[cultureKey] = value;
        }

        public object GetValue(string cultureKey)
        {
            object value;
            // A missing culture gives null, the same as a culture explicitly set to null.
            return _values.TryGetValue(cultureKey, out value) ? value : null;
        }

        public override bool Equals(object obj)
        {
            MultilingualString other = obj as MultilingualString;
            // Order-independent: both must have the same number of cultures, and each culture must
            // be present in the other with an equal value, e.g. {zh_CN=x, en_US=y} equals the same
            // pairs added in reverse order.
            return other != null && other._values.Count == _values.Count
                && _values.All(v => other._values.ContainsKey(v.Key) && Equals(other._values[v.Key], v.Value));
        }

        public override int GetHashCode()
        {
            // XOR of key and value hashes, so the result doesn't depend on dictionary order,
            // matching Equals.
            return _values.Aggregate(0, (h, v) => h ^ v.Key.GetHashCode() ^ (v.Value == null ? 0 : v.Value.GetHashCode()));
        }

        public override string ToString()
        {
            // Joins culture=value pairs with ';' in dictionary enumeration order, e.g.
            // zh_CN=x;en_US=y.
            return string.Join(";", _values.Select(v => v.Key + "=" + v.Value));
        }
    }

    public interface IDataDictInternal
    {
        string QueryValue { get; }
    }

    /// <summary>
    /// 数据字典值：键和显示值
    /// </summary>
    [Serializable]
    public class DataDict : IDataDictInternal
    {
        public DataDict(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; private set; }

        public string Value { get; private set; }

        string IDataDictInternal.QueryValue
        {
            get { return Key; }
        }

        public override bool Equals(object obj)
        {
            DataDict other = obj as DataDict;
            // The runtime type must match, so a DataDict never equals a DataDictList even with the
            // same key and value.
            return other != null && other.GetType() == GetType() && other.Key == Key && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return (Key ?? "").GetHashCode() ^ (Value ?? "").GetHashCode();
        }

        public override string ToString()
        {
            return Key;
        }
    }

    /// <summary>
    /// 数据字典列表：键和显示值各自以逗号连接
    /// </summary>
    [Serializable]
    public class DataDictList : DataDict, IEnumerable<DataDict>, IDataDictInternal
    {
        private readonly DataDict[] _items;

        public DataDictList(IEnumerable<DataDict> items)
            : this(items.ToArray())
        {
        }

        private DataDictList(DataDict[] items)
            : base(string.Join(",", items.Select(i => i.Key)), string.Join(",", items.Select(i => i.Value)))
        {
            _items = items;
        }

        string IDataDictInternal.QueryValue
        {
            // Wraps the joined keys in commas, e.g. ",1,2,", so every key, first and last
            // included, sits between two commas.
            get { return "," + Key + ","; }
        }

        public DataDict[] ToArray()
        {
            // Returns a copy, so callers can't change the list's own items array.
            return (DataDict[])_items.Clone();
        }

        public IEnumerator<DataDict> GetEnumerator()
        {
            return ((IEnumerable<DataDict>)_items).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// 字符串列表，以 Splitter 分隔保存为一个字符串
    /// </summary>
    [Serializable]
    public class StringList
    {
        public static readonly char Splitter = '|';

        private readonly List<string> _list;

        public StringList(string fullString)
        {
            // Null or empty input gives an empty list. Otherwise every '|' splits, so "a||b" gives
            // a, an empty entry and b, and FullString rebuilds the same text.
            _list = string.IsNullOrEmpty(fullString) ? new List<string>() : fullString.Split(Splitter).ToList();
        }

        public IEnumerable<string> List
        {
            get { return _list; }
        }

        public string FullString
        {
            get { return string.Join(Splitter.ToString(), _list); }
        }

        public override bool Equals(object obj)
        {
            StringList other = obj as StringList;
            return other != null && other.FullString == FullString;
        }

        public override int GetHashCode()
        {
            return FullString.GetHashCode();
        }

        public override string ToString()
        {
            return FullString;
        }
    }

    public interface IGTPEnumList
    {
        IEnumerable<string> Values { get; }
    }
}
