/*
 * Turns each projected row into a platform entity of the given type name. An alias without an
 * underscore sets a property directly. An alias such as Owner_Name sets Name on a linked entity
 * created for the link property Owner. Each linked entity is attached to the result at the Current
 * version once all columns are read. TransformList returns the list unchanged.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.EntityService.NHibernate.Transform
{
    public class AliasToGDOResultTransformer : global::NHibernate.Transform.IResultTransformer
    {
        private string _typeName;
        public AliasToGDOResultTransformer(string typeName)
        {
            _typeName = typeName;
        }

        #region IResultTransformer 成员

        public object TransformTuple(object[] tuple, string[] aliases)
        {
            IEntity rtn = EntityFactory.CreateEntity(_typeName);
            IPersistentEntityInfo entityInfo = MetadataHelper.Instance.GetPersistentEntityInfo(_typeName);
            IDictionary<string, IEntity> extMap = new Dictionary<string, IEntity>();

            for (int i = 0; i < tuple.Length; i++)
            {
                string alias = aliases[i];
                if (alias != null)
                {
                    // Only the first two segments are used, so A_B_C writes to property B of link
                    // A.
                    string[] names = alias.Split('_');
                    if (names.Length == 1)
                    {
                        rtn[alias] = tuple[i];
                    }
                    else
                    {
                        // The linked entity is created only if a link property with that name
                        // exists. Otherwise the column is dropped, and the next column with the
                        // same prefix searches again.
                        if (!extMap.ContainsKey(names[0]))
                        {
                            foreach (ILinkPropertyInfo p in entityInfo.GetAllLinkProperties())
                            {
                                if (p.Name == names[0])
                                {
                                    extMap[names[0]] = EntityFactory.CreateEntity(p.OppositeEntity.FullName);
                                    extMap[names[0]][names[1]] = tuple[i];
                                }
                            }

                        }
                        else
                        {
                            extMap[names[0]][names[1]] = tuple[i];
                        }
                    }

                }

            }
            // This cast requires the result entity to implement
            // IVersionedPropertyAccessorImplementor whenever any linked column was read.
            foreach (var kv in extMap)
            {
                ((IVersionedPropertyAccessorImplementor)rtn).Set(kv.Key, EntityValueVersion.Current, kv.Value);
            }
            return rtn;
        }

        public System.Collections.IList TransformList(System.Collections.IList list)
        {
            return list;
        }
        #endregion
    }
}
