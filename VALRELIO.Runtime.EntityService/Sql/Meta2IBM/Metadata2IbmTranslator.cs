/*
 * Produces one XML mapping document per query entity known to the metadata engine, in visit order.
 * Translate without arguments keeps every entity, while a filter that returns false excludes that
 * entity. Entities with IncludeAbstractedEntity set are always skipped.
 */
using System.Collections.Generic;
using System.Xml;

using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Java;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.EntityService.Sql.Meta2IBM
{
    internal class Metadata2IbmTranslator : IMatadata2IbmTranslator
    {
        public Metadata2IbmTranslator()  { }

        public XmlDocument[] Translate()
        {
            return this.Translate(null);
        }

        public XmlDocument[] Translate(QueryFilterPredicate filter)
        {
            IMetadataEngine metaEng = Metadata.Engine.MetadataEngineFactory.Engine;
            List<XmlDocument> ibmDocuments = new List<XmlDocument>();
            metaEng.VisitObjects(delegate(IRootMetadataObject rootObject, ref bool cancel)
            {
                // Every root object visited under RootObjectType.Entity is cast to
                // IQueryEntityInfo, so an object of any other type throws here.
                Metadata.Model.Query.IQueryEntityInfo entity = (Metadata.Model.Query.IQueryEntityInfo)rootObject;
                if (entity.IncludeAbstractedEntity || (filter != null && filter(entity) == false))
                {
                    // Returning without setting cancel skips only this entity, and the visit
                    // continues.
                    return;
                }

                VALRELIO.Runtime.EntityService.Sql.Meta2IBM.IBM.MappingTranslator translator = new IBM.QueryMappingTranslator(entity);

                XmlDocument xmldoc = translator.Translate();

                ibmDocuments.Add(xmldoc);
            } , RootObjectType.Entity);

            return ibmDocuments.ToArray();
        }
    }
}
