/*
 * Maps a multilingual string to one string column per supported culture, and the culture keys also
 * serve as the HQL component property names. The keys are read from SystemInfo once per type
 * instance. Column i is always paired with _cultureKeys[i] on read and write, so the mapping's
 * columns must follow the same key order. The value is mutable, so the copy, cache and merge hooks
 * all go through DeepCopy.
 */
using System;
using System.Data.Common;
using System.Linq;
using NHibernate;
using NHibernate.Engine;
using NHibernate.UserTypes;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.DataObject;

namespace VALRELIO.Runtime.EntityService.Entity.Type
{
    /// <summary>
    /// 多语言字符串：每个支持的语言版本一列（列名_语言），HQL中以 属性.语言 访问
    /// </summary>
    public class MultilingualStringType : ICompositeUserType
    {
        /// <summary>
        /// Captured when the type is constructed; later changes to the supported cultures are not
        /// seen by this instance.
        /// </summary>
        private readonly string[] _cultureKeys = SystemInfo.Instance.SupportedCultureKeys;

        public string[] PropertyNames
        {
            get { return _cultureKeys; }
        }

        public global::NHibernate.Type.IType[] PropertyTypes
        {
            // One string type per culture key, in the same order as PropertyNames.
            get { return _cultureKeys.Select(k => (global::NHibernate.Type.IType)NHibernateUtil.String).ToArray(); }
        }

        public System.Type ReturnedClass
        {
            get { return typeof(MultilingualString); }
        }

        public bool IsMutable
        {
            get { return true; }
        }

        public object GetPropertyValue(object component, int property)
        {
            return ((MultilingualString)component).GetValue(_cultureKeys[property]);
        }

        public void SetPropertyValue(object component, int property, object value)
        {
            ((MultilingualString)component).SetValue((string)value, _cultureKeys[property]);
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
            MultilingualString value = new MultilingualString();
            bool hasValue = false;
            for (int i = 0; i < names.Length; i++)
            {
                string text = (string)NHibernateUtil.String.NullSafeGet(dr, names[i], session);
                if (text != null)
                {
                    value.SetValue(text, _cultureKeys[i]);
                    hasValue = true;
                }
            }
            // The result is null unless at least one culture column has text. With two cultures,
            // both columns null gives null, while one filled column gives a value that holds only
            // that culture.
            return hasValue ? value : null;
        }

        public void NullSafeSet(DbCommand cmd, object value, int index, bool[] settable, ISessionImplementor session)
        {
            MultilingualString text = (MultilingualString)value;
            for (int i = 0; i < _cultureKeys.Length; i++)
            {
                if (settable[i])
                {
                    // A null value writes null to each settable column; index moves on only for
                    // settable columns.
                    NHibernateUtil.String.NullSafeSet(cmd, text == null ? null : text.GetValue(_cultureKeys[i]), index++, session);
                }
            }
        }

        public object DeepCopy(object value)
        {
            // Anything that is not a MultilingualString, including null, copies to null.
            MultilingualString text = value as MultilingualString;
            if (text == null)
            {
                return null;
            }
            MultilingualString copy = new MultilingualString();
            foreach (string key in _cultureKeys)
            {
                // Only cultures that have a value are copied, and only cultures listed in
                // _cultureKeys.
                if (text.GetValue(key) != null)
                {
                    copy.SetValue((string)text.GetValue(key), key);
                }
            }
            return copy;
        }

        public object Disassemble(object value, ISessionImplementor session)
        {
            // The cached state is a separate copy, so later edits to the entity's value do not
            // change the cached entry.
            return DeepCopy(value);
        }

        public object Assemble(object cached, ISessionImplementor session, object owner)
        {
            return DeepCopy(cached);
        }

        public object Replace(object original, object target, ISessionImplementor session, object owner)
        {
            // A merge stores a copy of the incoming value rather than sharing that instance with
            // the target entity.
            return DeepCopy(original);
        }
    }
}
