using System.Xml;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.GSql.Parser;

namespace VALRELIO.Runtime.EntityService.Entity.Meta2HBM
{
    internal interface IMetadata2HbmTranslator
    {
        XmlDocument[] Translate();

        XmlDocument[] Translate(EntityFilterPredicate filter);
    }
}
