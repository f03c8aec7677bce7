/*
 * Holds the named arguments collected while a query string is built, plus a prefix and suffix that
 * form the placeholder text for each name. An argument is added either under an explicit name or
 * under an automatic name, "P" plus the current count. Arguments are kept in insertion order,
 * which enumeration and ToDictionary follow. A second collection can be made over the same
 * argument list with a different prefix and suffix.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace VALRELIO.Runtime.EntityService.Query
{
	/// <summary>
    /// ParameterList
	/// </summary>
	public sealed class ArgumentCollection : IEnumerable<ArgumentCollection.Argument>
	{
        /// <summary>
        /// Each argument remembers the collection that created it, and its placeholder text is read
        /// from that collection's prefix and suffix each time it is requested.
        /// </summary>
        [DebuggerDisplay("{Value}", Name = "{ParameterName}")]
        public class Argument
        {
            private ArgumentCollection _collection;
            private string _parameterName;
            private object _value;

            internal Argument(ArgumentCollection coll,string name, object value)
            {
                _collection = coll;
                _parameterName = name;
                _value = value;
            }
            /// <summary>
            /// 参数名称
            /// </summary>
            public string ParameterName { get { return _parameterName; } }
            /// <summary>
            /// Example: with the prefix ":" and an empty suffix, an argument named "P0" gives
            /// ":P0". An argument added through another collection that shares the list keeps that
            /// collection's prefix and suffix.
            /// </summary>
            public string SqlParameterName { get { return _collection._prefix + _parameterName + _collection._suffix; } }
            /// <summary>
            /// 参数对应的值
            /// </summary>
            public object Value { get { return _value; } }
        }
        #region Member
        private List<Argument> _parameters;
        private string _prefix;
        internal string _suffix;

        #endregion

        #region Constructor

        public ArgumentCollection(string prefix, string suffix)
		{
            _prefix = prefix;
            _suffix = suffix;

			_parameters = new List<Argument>();
		}

        /// <summary>
        /// Shares the list itself, so arguments added through either collection appear in both.
        /// </summary>
        internal ArgumentCollection(ArgumentCollection coll, string prefix, string suffix)
        {
            _parameters = coll._parameters;
            _prefix = prefix;
            _suffix = suffix;
        }
		#endregion

        #region Properties
        public int Count { get { return _parameters.Count; } }
        #endregion

        #region Add Methods
        /// <summary>
        /// 添加参数，参数名称为"P" + Count
        /// </summary>
        /// <param name="value">参数值</param>
        public Argument Add(object value)
        {
            // The name depends only on the current count: the third argument added gets "P2".
            string name = "P" + _parameters.Count;
            return Add(name, value);
        }
        public Argument GetArgument(int index)
        {
            return _parameters[index];
        }
        /// <summary>
        /// 添加参数
        /// </summary>
        /// <param name="parameterName">参数名称</param>
        /// <param name="value">参数值</param>
        public Argument Add(string parameterName, object value)
        {
            Argument arg = new Argument(this,parameterName,value);
            _parameters.Add(arg);
            return arg;
        }


        /// <summary>
        /// Dictionary.Add throws ArgumentException if two arguments share a name.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            Dictionary<string, object> dic = new Dictionary<string, object>(Count);
            foreach (var item in _parameters)
            {
                dic.Add(item.ParameterName, item.Value);
            }
            return dic;
        }
        #endregion

        #region IEnumerable<Argument> 成员

       IEnumerator<Argument> IEnumerable<Argument>.GetEnumerator()
        {
            return _parameters.GetEnumerator();
        }

        #endregion

        #region IEnumerable 成员

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _parameters.GetEnumerator();
        }

        #endregion

    }
}
