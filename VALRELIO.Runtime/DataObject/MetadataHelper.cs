/*
 * One shared helper looks up entity metadata by entity name through the metadata engine. The
 * IEntity overloads just pass the entity's type name.
 */
using System;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.DataObject
{
    public interface IMetadataHelper
    {
        IEntityInfo GetEntityInfo(string entityName);

        IEntityInfo GetEntityInfo(IEntity entity);

        IPersistentEntityInfo GetPersistentEntityInfo(string entityName);

        IPersistentEntityInfo GetPersistentEntityInfo(IEntity entity);
    }

    /// <summary>
    /// 按实体名从元数据引擎取实体元数据，没有时返回 null
    /// </summary>
    public class MetadataHelper : IMetadataHelper
    {
        private static readonly IMetadataHelper _instance = new MetadataHelper();

        public static IMetadataHelper Instance
        {
            get { return _instance; }
        }

        public IEntityInfo GetEntityInfo(string entityName)
        {
            return MetadataEngineFactory.Engine.TryGetObject<IEntityInfo>(entityName);
        }

        public IEntityInfo GetEntityInfo(IEntity entity)
        {
            return GetEntityInfo(entity.GetTypeName());
        }

        public IPersistentEntityInfo GetPersistentEntityInfo(string entityName)
        {
            // Null both when the entity is unknown and when its metadata isn't persistent.
            return GetEntityInfo(entityName) as IPersistentEntityInfo;
        }

        public IPersistentEntityInfo GetPersistentEntityInfo(IEntity entity)
        {
            return GetPersistentEntityInfo(entity.GetTypeName());
        }
    }

    /// <summary>
    /// Data-layer error whose Message starts with [GDO], e.g. code 000002$X with parameter 5 gives
    /// "[GDO]000002$X: 5".
    /// </summary>
    [Serializable]
    public class VALRELIODataException : VALRELIORuntimeException
    {
        /// <summary>
        /// params lets callers list message parameters inline; with none, the message has no
        /// parameter part.
        /// </summary>
        public VALRELIODataException(string errorCode, params object[] parameters) : base(errorCode, parameters) { }

        protected override string ErrorCodePrefix
        {
            get { return "GDO"; }
        }
    }
}
