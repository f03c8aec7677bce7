/*
 * Builds a multilingual text value from one result column per supported culture. Each column is
 * named by the mapped column name, an underscore and the culture key.
 */
using System;
using System.Text;
using Ibatis.DataMapper.TypeHandlers;
using VALRELIO.Runtime.DataObject.Entity;
using System.Data;
using VALRELIO.Runtime.Core;

namespace VALRELIO.Runtime.EntityService.Ibatis.TypeHandlers
{
    /// <summary>
    /// 多语言的回调设置。
    /// </summary>
    public class MultilingualStringCallback : ITypeHandlerCallback
    {
        #region ITypeHandlerCallback 成员

        public void SetParameter(IParameterSetter setter, object parameter)
        {
            throw new NotImplementedException();
        }

        public object GetResult(IResultGetter getter)
        {
            MultilingualString mstr = new MultilingualString(false);
            SystemInfo systemInfo = SystemInfo.Instance;
            string[] supportedCultureKeys = systemInfo.SupportedCultureKeys;
            IDataReader reader = getter.DataReader;
            // Every supported culture key gets a value, so the result has an entry for each key
            // even when the row lacks some columns.
            foreach (string cultureKey in supportedCultureKeys)
            {
                //1.构造用于返回的ADO.NET 2.0数据表表头名称
                string columnName = getter.ColumnName + "_" + cultureKey;
                int ordinal;
                try
                {
                    // For mapped column NAME and culture key en, the reader is asked for column
                    // NAME_en.
                    ordinal = reader.GetOrdinal(columnName);
                }
                catch (IndexOutOfRangeException)
                {
                    // A missing column raises IndexOutOfRangeException from GetOrdinal. It is
                    // turned into -1 and stored as an empty string, the same result as a database
                    // null.
                    ordinal = -1;
                }
                if (ordinal < 0)
                    mstr.SetValue("", cultureKey);
                else
                {
                    string value = null;
                    if (!reader.IsDBNull(ordinal))
                    {
                        value = reader.GetString(ordinal);
                    }
                    else
                    {
                        value = "";
                    }
                    mstr.SetValue(value, cultureKey);
                }
            }
            return mstr;
        }

        public object ValueOf(string s)
        {
            throw new NotImplementedException();
        }

        public object NullValue
        {
            get { throw new NotImplementedException(); }
        }

        #endregion
    }
}
