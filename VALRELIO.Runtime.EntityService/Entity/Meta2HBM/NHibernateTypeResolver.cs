/*
 * Maps a persistent property's basic data type to an NHibernate type and exposes that type's name.
 * The IsUnicode flag picks between the Unicode and ANSI variants for character, string and
 * long-text types. Any basic type not listed throws NotSupportedException.
 */
using System;
using NHibernate;
using NHibernate.Type;
using VALRELIO.Runtime.Metadata;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.EntityService.Entity.Meta2HBM
{
    internal static class NHibernateTypeResolver
    {
        #region Protected Static Methods
        private static IType ResolveType(IPersistentPropertyInfo pi)
        {
            DataType dataType=pi.DataType;
            bool isUnicode = pi.IsUnicode;
            // Example: a String or Char property maps to String when IsUnicode is true and to
            // AnsiString when it is false. A Character property maps to Character or AnsiChar in
            // the same way.
            switch (dataType.BasicType)
            {
                case BasicDataType.Boolean:
                    return NHibernateUtil.Boolean;
                case BasicDataType.Character:
                    if (isUnicode)
                        return NHibernateUtil.Character;
                    return NHibernateUtil.AnsiChar;
                case BasicDataType.DateTime:
                    return NHibernateUtil.DateTime;
                case BasicDataType.Decimal:
                    return NHibernateUtil.Decimal;
                case BasicDataType.Double:
                    return NHibernateUtil.Double;
                case BasicDataType.Integer:
                    return NHibernateUtil.Int32;
                case BasicDataType.Long:
                    return NHibernateUtil.Int64;
                case BasicDataType.BigBinary:
                    return NHibernateUtil.Binary;
                case BasicDataType.String:
                case BasicDataType.Char:
                    if (isUnicode)
                        return NHibernateUtil.String;
                    return NHibernateUtil.AnsiString;
                // Guid values map to the string type regardless of IsUnicode.
                case BasicDataType.Guid:
                    return NHibernateUtil.String;
                case BasicDataType.Blob:
                case BasicDataType.LongBinary:
                    return NHibernateUtil.BinaryBlob;
                // Long-text types use StringClob only when Unicode; otherwise they map to
                // AnsiString, not to a clob type.
                case BasicDataType.Text:
                case BasicDataType.Clob:
                case BasicDataType.LongChar:

                    if (isUnicode)
                        return NHibernateUtil.StringClob;
                    return NHibernateUtil.AnsiString;
                default:
                    throw new NotSupportedException();
            }
        }
        #endregion
        /// <summary>
        /// Returns the resolved type's Name, or null if resolution yields no type. Unsupported
        /// basic types throw before this check is reached.
        /// </summary>
        public static String ResolveNHibernateTypeName(IPersistentPropertyInfo property)
        {
            IType type = ResolveType(property);
            if (type == null) return null;
            return type.Name;
        }

    }
}
