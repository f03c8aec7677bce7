/*
 * Turns one named property of an entity into query text. ToHQLString uses link properties by name,
 * compiles expression properties for a culture key, and otherwise writes the property name with an
 * optional culture suffix. It prefixes the alias when one is given. ToGSQLString compiles
 * data-field expressions and throws for any property that is not an expression property. Both
 * paths call SetToUpperValue, which sets ToUpper from the property's own setting or, for a query
 * property without one, from its first mapped source property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Runtime.Metadata;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Metadata.Model.Query;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Utils;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.EntityService.Query;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.EntityService.Common;

namespace VALRELIO.Runtime.EntityService.Projections
{
    /// <summary>
    /// 实体的属性投投影
    /// </summary>
    internal class SimpleProjection : Projection
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<SimpleProjection>();

        private string _propertyName;
        /// <summary>
        /// When this is empty, ToHQLString fills it with the current culture key for expression
        /// properties, and that value stays in place for later calls on this instance.
        /// </summary>
        private string _cultureKey;

        /// <summary>
        /// 属性名
        /// </summary>
        public string PropertyName
        {
            get
            {
                return _propertyName;
            }

            set
            {
                _propertyName = value;
            }
        }

        /// <summary>
        /// 对于有多语言属性，制定属性属性
        /// </summary>
        public string CultureKey
        {
            get
            {
                return _cultureKey;
            }

            set
            {
                _cultureKey = value;
            }
        }

        private bool _toUpper = false;

        internal bool ToUpper
        {
            get { return _toUpper; }
        }


        /// <summary>
        /// HQL转换
        /// </summary>
        /// <param name="entityInfo">持久化实体</param>
        /// <param name="alias">别名</param>
        internal override String ToHQLString(IPersistentEntityInfo entityInfo, String alias)
        {
            // The lookup may give null. A null property skips the upper-case flag and ends in the
            // plain-name branch.
            IPropertyInfo propertyInfo = entityInfo[_propertyName];

            string result = null;

            if (propertyInfo is ILinkPropertyInfo)
            {
                result = propertyInfo.Name;
            }
            else
            {
                if (propertyInfo != null)
                    SetToUpperValue(propertyInfo);


                if (propertyInfo is IPropertyExpression)
                {   
                    if (string.IsNullOrEmpty(this._cultureKey))
                    {
                        // This writes the field rather than a local, so later renders of this
                        // projection reuse this culture.
                        this._cultureKey = SystemInfo.Instance.CurrentCultureKey;
                    }

                    result = ((IPropertyExpression)propertyInfo).CompilePropertyExpression(this._cultureKey);

                }
                else
                {
                    // For example, name "Title" with culture key "en" gives "Title.en", and with
                    // alias "t" the returned text is "t.Title.en".
                    result = _propertyName + (string.IsNullOrWhiteSpace(this._cultureKey) ? "" : "." + this._cultureKey);
                }
            }

            if (string.IsNullOrWhiteSpace(alias))
            {
                return result;
            }
            else
            {
                return alias + "." + result;
            }
        }


        private void SetToUpperValue(IPropertyInfo propertyInfo)
        {
            if (propertyInfo is IQueryPropertyInfo)
            {
                var queryProperty = (IQueryPropertyInfo)propertyInfo;
                // An explicit setting on the query property wins. Without one, the flag comes from
                // the first mapping's source property.
                bool hasToUpperSetting = queryProperty.ExtData.HasExtendData("S_PropertyToUpper");

                if (hasToUpperSetting)
                {
                    _toUpper = queryProperty.ExtData.GetBoolean("S_PropertyToUpper", false);
                }

                // Follows the first mapping to the entity behind its alias and recurses on that
                // property, which may itself be a query property with further mappings.
                if (!hasToUpperSetting && queryProperty.Mappings.Count > 0)
                {
                    var firstMap = queryProperty.Mappings[0];
                    var parent = MetadataUtils.GetParent<IQueryEntityInfo>(queryProperty);
                    IEntityInfo entityInfo = parent.GetEntityByAlias(firstMap.RelatedEntityAlias);
                    propertyInfo = entityInfo[firstMap.PropertyName];

                    SetToUpperValue(propertyInfo);
                }
            }
            else
            {
                // Properties that are not query properties read the flag directly, with false when
                // it is absent.
                _toUpper = propertyInfo.ExtData.GetBoolean("S_PropertyToUpper", false);
            }
        }

        /// <summary>
        /// GSQL转换
        /// </summary>
        /// <param name="entityInfo">实体</param>
        /// <param name="forCondition">是否用于条件</param>
        internal override string ToGSQLString(IEntityInfo entityInfo, bool forCondition)
        {
            IPropertyInfo propertyInfo = entityInfo[_propertyName];

            if (propertyInfo is IPropertyExpression)
            {
                this.SetToUpperValue(propertyInfo);
                // forCondition selects only the first field. For example, compiled fields a and b
                // give "a" in a condition and "a,b" in a select list.
                string[] dataFields = ((IPropertyExpression)propertyInfo).CompileDataFieldExpression(this._cultureKey);

                if (forCondition)
                {
                    return dataFields[0];
                }
                else
                {
                    return string.Join(",", dataFields);
                }
                
                
            }

            // Reached both for a missing property and for any property that is not an expression
            // property.
            logger.WriteTraceLog(LogLevel.ERROR, "没有找到实体中对应的属性");
            throw new VALRELIODasException(DasErrorCode.CANNOT_FIND_PROPERTY_PROPERTY_IN_ENTITY, new object[] { entityInfo.FullName, _propertyName });
            
        }

        internal override Projection ConvertToQueryConditionProjection(IDictionary<string, string> propertyPathAliasMap)
        {
            // The map must contain the property name, because the indexer throws
            // KeyNotFoundException otherwise. The mapped text becomes the expression of a new
            // ExpressionProjection.
            return new ExpressionProjection() { Expression = propertyPathAliasMap[_propertyName] };
        }
    }
}
