/*
 * Accumulates the outcome of an import run: callers bump pass and error row counters one at a time
 * and append error codes and messages to two separate lists, while Time is a free-form string the
 * caller sets.
 */
using System.Collections.Generic;

namespace VALRELIO.AppFrame.Common
{
    public class HandleResult
    {
        private string _time;
        private int _errorRowCount;
        private int _passRowCount;
        /// <summary>
        /// Codes and infos are appended by separate calls, so nothing keeps the two lists the same
        /// length or aligned by index.
        /// </summary>
        private List<string> _rowErrorCodes; //错误代码
        private List<string> _rowErrorInfos; //错误信息

        public string Time
        {
            get { return this._time; }
            set { this._time = value; }
        }
        public int ErrorRowCount
        {
            get { return this._errorRowCount; }
        }
        public int PassRowCount
        {
            get { return this._passRowCount; }
        }
        public List<string> RowErrorCodes
        {
            get { return this._rowErrorCodes; }
        }
        public List<string> RowErrorInfos
        {
            get { return this._rowErrorInfos; }
        }

        /// <summary>
        /// Counters start at zero and both lists start empty.
        /// </summary>
        public HandleResult()
        {
            _errorRowCount = 0;
            _passRowCount = 0;
            _rowErrorCodes = new List<string>();
            _rowErrorInfos = new List<string>();
        }

        public void AddPassCount()
        {
            this._passRowCount++;
        }

        public void AddErrorCount()
        {
            this._errorRowCount++;
        }

        public void AddErrorCodes(string code)
        {
            this._rowErrorCodes.Add(code);
        }

        public void AddErrorInfos(string info)
        {
            this._rowErrorInfos.Add(info);
        }
    }
}
