/*
 * Converts between enum objects and database values for iBATIS. Reading takes the raw column value
 * as text and looks it up with EnumFactory, using a type name carried in the mapped column name.
 * Writing stores the enum's Value, wrapped in commas for composite enums, or DBNull for null. The
 * type name read from BusinessAttribute in the constructor is used only when parsing a string
 * through ValueOf.
 */
using System;
using System.Data;
using Ibatis.DataMapper.TypeHandlers;
using VALRELIO.Runtime.DataObject.Enums;
using VALRELIO.Runtime.Core.Loaders;
using VALRELIO.Runtime.Core.Extension;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model.GEnum;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Logging;

namespace VALRELIO.Runtime.EntityService.Ibatis.TypeHandlers
{
    /// <summary>
    /// GDO枚举类型回调
    /// </summary>
    public class GDOEnumCallback : ITypeHandlerCallback
    {
        private static readonly IGTPLog logger=VALRELIOLogManager.GetLogger<GDOEnumCallback>();
        private string _typeName;
        /// <summary>
        /// 构造类
        /// </summary>
        public GDOEnumCallback()
        {}

        /// <summary>
        /// Logs and throws VALRELIOMetadataException when the type has no BusinessAttribute. The
        /// parameterless constructor leaves _typeName null.
        /// </summary>
        public GDOEnumCallback(Type type)
        {
            BusinessAttribute metadata=(BusinessAttribute)Attribute.GetCustomAttribute(type, typeof(BusinessAttribute));
            if (metadata == null) 
            {
                logger.WriteTraceLog(LogLevel.EXCEPTION, "未找到给定的元数据文件[" + type.FullName + "],或元数据文件格式不正确");
                throw new VALRELIOMetadataException("000005$METADATA_NOT_EXIST", type.FullName);
            }
            _typeName = metadata.MetadataName;
        }
        /// <summary>
        /// 将字符串值转换为枚举类型
        /// </summary>
        /// <param name="value">字符串值</param>
        /// <returns>解析后的枚举</returns>
        private IEnum ParseEnum(string value)
        {
            if (value == null)
            {
                return null;
            }
            return EnumFactory.ValueOf(_typeName, value); 
        }

        #region ITypeHandlerCallback 成员

        public object GetResult(IResultGetter getter)
        {
            // The column name must have the form column|typeName. The part before '|' selects the
            // reader column and the part after it is the enum type name, so a name without '|'
            // fails with an index error.
            string[] columnNames = getter.ColumnName.Split(new char[] { '|' });
            IDataReader iDataReader=getter.DataReader;
            int ordinal1 = iDataReader.GetOrdinal(columnNames[0]);
            // A database null returns null before EnumFactory is called. Any other value is
            // converted with ToString, so a numeric 3 is looked up as "3".
            string value = iDataReader.IsDBNull(ordinal1) ?  null : iDataReader.GetValue(ordinal1).ToString();
            string typeName = columnNames[1];
            if (value == null) return null;
            VALRELIOEnum result= EnumFactory.ValueOf(typeName, value);
            return result;
        }

        public object NullValue
        {
            get { return null; }
        }


        #endregion

        #region ITypeHandlerCallback 成员


        public void SetParameter(IParameterSetter setter, object parameter)
        {
            object paraValue = null;
            if (parameter == null)
            {
                paraValue = DBNull.Value;
            }
            else
            {
                // Any non-null parameter must be a VALRELIOEnum, or this cast throws.
                VALRELIOEnum enums = (VALRELIOEnum)parameter;
                if (enums.IsComposite)
                {
                    // A composite enum whose Value is X is sent as ",X,", with commas on both
                    // sides.
                    paraValue = ("," + enums.Value + ",");
                }
                else
                {
                    paraValue = enums.Value;
                }

            }
            setter.DataParameter.Value = paraValue;
        }

        public object ValueOf(string s)
        {
            return ParseEnum(s);
        }

        #endregion
    }
}
