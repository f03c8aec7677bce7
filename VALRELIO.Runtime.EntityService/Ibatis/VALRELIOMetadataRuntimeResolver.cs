/*
 * Resolves type names found in iBATIS maps. It tries qualified runtime type names first, then
 * names the metadata engine knows (which become generated entity classes), and finally the
 * standard iBATIS resolution.
 */
using System;
using Ibatis.Common.Utilities.TypesResolver;
using VALRELIO.Runtime.Metadata.Model.GEnum;
using VALRELIO.Runtime.DataObject.Enums;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Core.Databases;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.DataObject.Entity;

namespace VALRELIO.Runtime.EntityService.Ibatis
{
    internal class VALRELIOMetadataRuntimeResolver:TypeResolver
    {
        #region TypeResolver Members

        public override Type Resolve(string typeName)
        {
            // Order matters: a name that is both qualified and a metadata object resolves as a
            // runtime type, and only names rejected by both checks reach base.Resolve.
            if (RuntimeResolver.IsQualifiedTypeName(typeName))
            {
                //根据强类型名称解析运行时类型
                return RuntimeResolver.ResolveRuntimeType(typeName, true);
            }
            else if (MetadataEngineFactory.Engine.HasObject(typeName))
            {
                //根据弱类型名称，解析为运行时GDO
                return EntityFactory.GetRuntimeClass(typeName);
            }
            //原始方式：直接返回type
            return base.Resolve(typeName);
        }

        #endregion
    }
}
