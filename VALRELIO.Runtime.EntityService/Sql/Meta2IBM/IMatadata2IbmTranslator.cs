/*
 * Contract for translating query metadata into XML documents, optionally filtered by a query
 * predicate.
 */
using System.Xml;

namespace VALRELIO.Runtime.EntityService.Sql.Meta2IBM
{
    internal interface IMatadata2IbmTranslator
    {
        XmlDocument[] Translate();

        XmlDocument[] Translate(QueryFilterPredicate filter);
    }
}
