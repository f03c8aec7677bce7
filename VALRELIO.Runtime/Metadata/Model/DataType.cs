/*
 * Declares the metadata model's type vocabulary and DataType, which resolves a basic type to the
 * .NET type holding its values, defaulting to string.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Enums;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.Metadata.Model
{
    /// <summary>
    /// 元数据根对象（实体、关系、数据表）
    /// </summary>
    public interface IRootMetadataObject
    {
        string FullName { get; }
    }

    /// <summary>
    /// Chooses which kind of root object a metadata visit walks.
    /// </summary>
    public enum RootObjectType
    {
        Entity,
        RelationInfo,
        DataTable
    }

    /// <summary>
    /// 基本数据类型（各处代码使用的写法都在此声明）
    /// </summary>
    public enum BasicDataType
    {
        Integer,
        Long,
        Decimal,
        Double,
        Boolean,
        Character,
        Char,
        String,
        /// <summary>
        /// These aliases share String's value, so they compare equal to it, and ToString on such a
        /// value may return any one of the shared names.
        /// </summary>
        StringType = String,
        STRING_TYPE = String,
        DateTime,
        Guid,
        Text,
        Clob,
        Blob,
        BigBinary,
        LongBinary,
        LongChar,
        MultilingualString,
        MultilingualText,
        Dict,
        /// <summary>
        /// Both aliases equal Dict, so they map to the DataDict runtime type below.
        /// </summary>
        DataDictType = Dict,
        DataDict = Dict,
        Enum,
        EnumType = Enum,
        Composite,
        ClassObject
    }

    /// <summary>
    /// 列的数据库类型
    /// </summary>
    public enum DbType
    {
        AnsiString,
        String,
        Int32,
        Int64,
        Decimal,
        Double,
        Boolean,
        DateTime,
        Binary
    }

    /// <summary>
    /// 属性的数据类型
    /// </summary>
    public class DataType
    {
        /// <summary>
        /// Types absent here, such as String, Char, Guid, Text and Clob, fall back to string in the
        /// constructor; Blob, BigBinary and LongBinary all map to byte[].
        /// </summary>
        private static readonly Dictionary<BasicDataType, Type> _runtimeTypes = new Dictionary<BasicDataType, Type>
        {
            { BasicDataType.Integer, typeof(int) }, { BasicDataType.Long, typeof(long) },
            { BasicDataType.Decimal, typeof(decimal) }, { BasicDataType.Double, typeof(double) },
            { BasicDataType.Boolean, typeof(bool) }, { BasicDataType.Character, typeof(char) },
            { BasicDataType.DateTime, typeof(DateTime) }, { BasicDataType.BigBinary, typeof(byte[]) },
            { BasicDataType.LongBinary, typeof(byte[]) }, { BasicDataType.Blob, typeof(byte[]) },
            { BasicDataType.MultilingualString, typeof(MultilingualString) },
            { BasicDataType.MultilingualText, typeof(MultilingualString) },
            { BasicDataType.Dict, typeof(DataDict) }, { BasicDataType.Enum, typeof(VALRELIOEnum) }
        };

        public DataType(BasicDataType basicType, string fullTypeName, bool isCollection)
        {
            BasicType = basicType;
            // A null name falls back to the enum name, e.g. Integer gives Integer; for aliased
            // values the name chosen is not fixed.
            FullTypeName = fullTypeName ?? basicType.ToString();
            IsCollection = isCollection;
            Type type;
            BasicRuntimeType = _runtimeTypes.TryGetValue(basicType, out type) ? type : typeof(string);
        }

        public BasicDataType BasicType { get; private set; }

        public string FullTypeName { get; private set; }

        public bool IsCollection { get; private set; }

        public Type BasicRuntimeType { get; private set; }

        public string BasicRuntimeTypeName
        {
            // E.g. a Blob type reports System.Byte[], and a Guid type reports System.String.
            get { return BasicRuntimeType.FullName; }
        }
    }

    public static class CollectionInfo
    {
        public static bool IsCollectionProperty(IPropertyInfo property)
        {
            // Requires a non-null property with a data type; reads the flag set at construction.
            return property.DataType.IsCollection;
        }
    }
}
