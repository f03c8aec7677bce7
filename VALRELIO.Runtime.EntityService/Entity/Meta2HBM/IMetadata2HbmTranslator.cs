/*
 * Contract for producing hbm mapping documents from metadata, either unfiltered or limited by an
 * entity filter predicate.
 */
using System.Xml;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Runtime.EntityService.Entity.Meta2HBM
{
    internal interface IMetadata2HbmTranslator
    {
        XmlDocument[] Translate();

        XmlDocument[] Translate(EntityFilterPredicate filter);
    }
}
