/*
 * Translates one query entity into an XML mapping document. A fresh translation context is
 * created, a QueryEntityTranslator fills the context's document, and that document is returned, so
 * Translate must finish before the document is read.
 */
using System.Xml;
using VALRELIO.Runtime.Metadata.Model.Query;
using VALRELIO.Runtime.Metadata.Engine;

namespace VALRELIO.Runtime.EntityService.Sql.Meta2IBM.IBM
{
    internal class QueryMappingTranslator : MappingTranslator
    {
        private IQueryEntityInfo _entity;

        public QueryMappingTranslator(IQueryEntityInfo entity)
        {
            _entity = entity;
        }

        public override XmlDocument Translate()
        { 
            IBMTranslateContext context = GetNewIBMTranslateContext();

            QueryEntityTranslator queryTranslator = GetQueryTranslator(_entity, context);

            queryTranslator.Translate();

            return context.Document;
        }

        private QueryEntityTranslator GetQueryTranslator(IQueryEntityInfo entity, IBMTranslateContext context)
        {
            return new QueryEntityTranslator(entity, context);                    
        }
    }
}
