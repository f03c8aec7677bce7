/*
 * Maps a database foreign-key name back to the relation metadata that declares it, so a constraint
 * error can be described by the constrained entity and property and by the master entity.
 */
using System;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.Metadata.MetadataCach
{
    /// <summary>
    /// 外键错误的说明：外键所在实体及属性、主实体和业务组件
    /// </summary>
    [Serializable]
    public class ExceptionWrapper
    {
        public string SelfEntityFullName { get; set; }

        public string SelfPropertyName { get; set; }

        public string MastEntityFullName { get; set; }

        public string ModuleCode { get; set; }
    }

    /// <summary>
    /// 按外键名（关系元数据的 foreignKey 特性）找出外键所属的关系
    /// </summary>
    public static class ForeignKeyCach
    {
        public static ExceptionWrapper GetExceptionMessage(string foreignKeyName)
        {
            ExceptionWrapper wrapper = null;
            // Only relation root objects are visited, and names are compared ignoring case; the
            // callback passes its result out through the captured wrapper, which stays null when
            // no relation matches.
            MetadataEngineFactory.Engine.VisitObjects(delegate(IRootMetadataObject rootObject, ref bool cancel)
            {
                MetadataEngine.RelationInfo relation = (MetadataEngine.RelationInfo)rootObject;
                if (string.Equals(relation.ForeignKeyName, foreignKeyName, StringComparison.OrdinalIgnoreCase))
                {
                    // 多对一的外键在源实体的表上，其余关系的外键在目标实体的表上
                    bool onSource = relation.RelationType == RelationType.ManyToOne;
                    // E.g. a one-to-many from Customer to Order gives self entity Order and master
                    // Customer. For one-to-one, the property is the destination property name, or
                    // the source entity's name when that is null. Other relation types use the
                    // column-mapping property. ModuleCode is left unset.
                    wrapper = new ExceptionWrapper
                    {
                        SelfEntityFullName = onSource ? relation.SourceEntityName : relation.DestinationEntityName,
                        SelfPropertyName = relation.RelationType == RelationType.OneToOne
                            ? relation.DestinationPropertyName ?? relation.SourceEntity.Name : relation.ColumnMappingProperty.Name,
                        MastEntityFullName = onSource ? relation.DestinationEntityName : relation.SourceEntityName
                    };
                    // Only the first match is kept.
                    cancel = true;
                }
            }, RootObjectType.RelationInfo);
            return wrapper;
        }
    }
}
