/*
 * Maps a data dictionary value to two string columns, the display value first and the key second,
 * which HQL sees as the Value and Key component properties. When the is_composite parameter is
 * "true" the type returns lists instead: keys and values are each stored comma-joined and wrapped
 * in commas, and on reading both columns are split and paired by position. Values are treated as
 * immutable, so the copy, cache and merge hooks return the same object.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using NHibernate;
using NHibernate.Engine;
using NHibernate.UserTypes;
using VALRELIO.Runtime.DataObject;

namespace VALRELIO.Runtime.EntityService.Entity.Type
{
    /// <summary>
    /// 数据字典：显示值和键两列（列名、列名_K），HQL中以 属性.Value、属性.Key 访问；
    /// 字典列表的键和值各自以逗号连接并以逗号包围
    /// </summary>
    public class DataDictType : ICompositeUserType, IParameterizedType
    {
        public const string IsComposite = "is_composite";

        private static readonly string[] _propertyNames = { "Value", "Key" };
        private bool _isList;

        public void SetParameterValues(IDictionary<string, string> parameters)
        {
            string isComposite;
            // The comparison is exact, so a missing value, "True" or any other text leaves
            // single-value mode.
            _isList = parameters.TryGetValue(IsComposite, out isComposite) && isComposite == "true";
        }

        public string[] PropertyNames
        {
            get { return _propertyNames; }
        }

        public global::NHibernate.Type.IType[] PropertyTypes
        {
            get { return new global::NHibernate.Type.IType[] { NHibernateUtil.String, NHibernateUtil.String }; }
        }

        public System.Type ReturnedClass
        {
            get { return _isList ? typeof(DataDictList) : typeof(DataDict); }
        }

        public bool IsMutable
        {
            get { return false; }
        }

        public object GetPropertyValue(object component, int property)
        {
            DataDict dict = (DataDict)component;
            // Index 0 is the value column and 1 is the key column, in the same order as
            // _propertyNames and the column order read in NullSafeGet.
            string value = property == 0 ? dict.Value : dict.Key;
            // In list mode the text is wrapped in commas, so "a,b" is stored as ",a,b,".
            return _isList ? "," + value + "," : value;
        }

        public void SetPropertyValue(object component, int property, object value)
        {
            throw new NotSupportedException("DataDict is immutable");
        }

        public new bool Equals(object x, object y)
        {
            return object.Equals(x, y);
        }

        public int GetHashCode(object x)
        {
            return x == null ? 0 : x.GetHashCode();
        }

        public object NullSafeGet(DbDataReader dr, string[] names, ISessionImplementor session, object owner)
        {
            string value = (string)NHibernateUtil.String.NullSafeGet(dr, names[0], session);
            string key = (string)NHibernateUtil.String.NullSafeGet(dr, names[1], session);
            // Null is returned only when both columns are null; if one column is null, the object
            // is still built with a null part.
            if (key == null && value == null)
            {
                return null;
            }
            if (!_isList)
            {
                return new DataDict(key, value);
            }
            // A null side counts as empty, and outer commas are trimmed before splitting. The key
            // list sets the item count and missing values become null, so key ",1,2," with value
            // ",A," gives (1,A) and (2,null). An empty key column still yields one item whose key
            // is "".
            string[] keys = (key ?? "").Trim(',').Split(',');
            string[] values = (value ?? "").Trim(',').Split(',');
            return new DataDictList(keys.Select((k, i) => new DataDict(k, i < values.Length ? values[i] : null)));
        }

        public void NullSafeSet(DbCommand cmd, object value, int index, bool[] settable, ISessionImplementor session)
        {
            for (int i = 0; i < 2; i++)
            {
                if (settable[i])
                {
                    // index advances only for settable columns, so skipped columns take no
                    // parameter slot; a null value writes null to each settable column.
                    NHibernateUtil.String.NullSafeSet(cmd, value == null ? null : GetPropertyValue(value, i), index++, session);
                }
            }
        }

        public object DeepCopy(object value)
        {
            return value;
        }

        public object Disassemble(object value, ISessionImplementor session)
        {
            return value;
        }

        public object Assemble(object cached, ISessionImplementor session, object owner)
        {
            return cached;
        }

        public object Replace(object original, object target, ISessionImplementor session, object owner)
        {
            return original;
        }
    }
}
