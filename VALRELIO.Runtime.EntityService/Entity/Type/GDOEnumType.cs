/*
 * Two single-column NHibernate user types, each storing a value object as one string. The enum
 * type reads its enum type name and an optional column length from mapping parameters. It turns
 * column text into an enum through EnumFactory using that type name, and writes the enum's Value
 * back. The string-list type stores a StringList as its FullString. Both are immutable to
 * NHibernate, so the copy, cache and merge hooks hand back the same instance.
 */
using System.Collections.Generic;
using System.Data.Common;
using NHibernate;
using NHibernate.Engine;
using NHibernate.SqlTypes;
using NHibernate.UserTypes;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Enums;

namespace VALRELIO.Runtime.EntityService.Entity.Type
{
    /// <summary>
    /// 枚举：以枚举值保存在一列中（组合枚举的值以逗号连接），参数为枚举类型名、是否组合和列长
    /// </summary>
    public class GDOEnumType : IUserType, IParameterizedType
    {
        public const string TYPE_NAME = "type_name";

        public const string IsComposite = "is_composite";

        private string _typeName;
        /// <summary>
        /// Used as the column length when the mapping gives no type_length.
        /// </summary>
        private int _length = 50;

        public void SetParameterValues(IDictionary<string, string> parameters)
        {
            // type_name is read with the indexer, so a mapping without it fails here. type_length
            // is optional, but when present it must parse as an integer.
            _typeName = parameters[TYPE_NAME];
            string length;
            if (parameters.TryGetValue("type_length", out length))
            {
                _length = int.Parse(length);
            }
        }

        public SqlType[] SqlTypes
        {
            // A new array on each call, sized from _length, so type_length "20" gives a string
            // type of length 20.
            get { return new SqlType[] { SqlTypeFactory.GetString(_length) }; }
        }

        public System.Type ReturnedType
        {
            get { return typeof(VALRELIOEnum); }
        }

        public bool IsMutable
        {
            get { return false; }
        }

        public new bool Equals(object x, object y)
        {
            return object.Equals(x, y);
        }

        public int GetHashCode(object x)
        {
            return x == null ? 0 : x.GetHashCode();
        }

        public object NullSafeGet(DbDataReader rs, string[] names, ISessionImplementor session, object owner)
        {
            // The column text is resolved against the enum type named in the mapping; NullSafeSet
            // writes the enum's Value, and this method reads it back.
            return EnumFactory.ValueOf(_typeName, (string)NHibernateUtil.String.NullSafeGet(rs, names[0], session));
        }

        public void NullSafeSet(DbCommand cmd, object value, int index, ISessionImplementor session)
        {
            // A null enum writes null; otherwise only its Value string is stored.
            NHibernateUtil.String.NullSafeSet(cmd, value == null ? null : ((VALRELIOEnum)value).Value, index, session);
        }

        public object DeepCopy(object value)
        {
            return value;
        }

        public object Replace(object original, object target, object owner)
        {
            return original;
        }

        public object Assemble(object cached, object owner)
        {
            return cached;
        }

        public object Disassemble(object value)
        {
            return value;
        }
    }

    /// <summary>
    /// 字符串列表：以分隔符连接保存在一列中
    /// </summary>
    public class StringListType : IUserType
    {
        public SqlType[] SqlTypes
        {
            // The column length is fixed at 2000, and no mapping parameter changes it.
            get { return new SqlType[] { SqlTypeFactory.GetString(2000) }; }
        }

        public System.Type ReturnedType
        {
            get { return typeof(StringList); }
        }

        public bool IsMutable
        {
            get { return false; }
        }

        public new bool Equals(object x, object y)
        {
            return object.Equals(x, y);
        }

        public int GetHashCode(object x)
        {
            return x == null ? 0 : x.GetHashCode();
        }

        public object NullSafeGet(DbDataReader rs, string[] names, ISessionImplementor session, object owner)
        {
            string value = (string)NHibernateUtil.String.NullSafeGet(rs, names[0], session);
            // Null column text gives a null list rather than an empty one.
            return value == null ? null : new StringList(value);
        }

        public void NullSafeSet(DbCommand cmd, object value, int index, ISessionImplementor session)
        {
            // FullString is what gets stored, and reading passes that same text to the StringList
            // constructor.
            NHibernateUtil.String.NullSafeSet(cmd, value == null ? null : ((StringList)value).FullString, index, session);
        }

        public object DeepCopy(object value)
        {
            return value;
        }

        public object Replace(object original, object target, object owner)
        {
            return original;
        }

        public object Assemble(object cached, object owner)
        {
            return cached;
        }

        public object Disassemble(object value)
        {
            return value;
        }
    }
}
