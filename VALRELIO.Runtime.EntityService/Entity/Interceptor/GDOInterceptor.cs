/*
 * Adjusts NHibernate's handling of platform entities: an entity counts as new exactly when its key
 * property is null, and its mapped name comes from the entity's own type name. Objects that are
 * not IEntity, or that lack metadata or a key property name, fall back to the base interceptor.
 * INSTANCE is the shared instance created in the static constructor.
 */
using System;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.Metadata.Model.Entity;
using NHibernate;

namespace VALRELIO.Runtime.EntityService.Entity.Interceptor
{
    public class GDOInterceptor : EmptyInterceptor
    {
        public static IInterceptor INSTANCE;
        private static IMetadataHelper helper;
        static GDOInterceptor()
        {
            INSTANCE = new GDOInterceptor();
            helper = DataObject.MetadataHelper.Instance;
        }

        public override bool? IsTransient(object obj)
        {
            if (obj == null || !(obj is IEntity))
            {
                return base.IsTransient(obj);
            }
            IEntity entity = (IEntity)obj;
            IEntityInfo entityInfo = helper.GetEntityInfo(entity);
            if (entityInfo == null)
            {
                return base.IsTransient(obj);
            }
            IEntityKeyInfo key = entityInfo.EntityKey;
            string keyName = key == null ? null : key.PropertyName;
            if (string.IsNullOrEmpty(keyName)) return base.IsTransient(obj);
            // A key value of null makes the entity transient, so NHibernate treats it as one to
            // insert. Any non-null key, even zero, marks it persistent.
            if (entity[keyName] == null)
            {
                return true;
            }
            return false;
        }

        public override String GetEntityName(Object entity)
        {
            IEntity en = entity as IEntity;
            if (en != null)
            {
                return en.GetTypeName();
            }
            else
            {
                return base.GetEntityName(entity);
            }
        }
    }
}
