/*
 * Base for translators that produce an XML document. GetNewIBMTranslateContext gives each one a
 * fresh document with a version 1.0, UTF-8 declaration, wrapped in a context that carries the
 * class's prefix and namespace fields.
 */
#region using

using System.Xml;

#endregion

namespace VALRELIO.Runtime.EntityService.Sql.Meta2IBM.IBM
{
    /// <summary>
    /// 封装的转换类，实现类定义为internal
    /// 需要转换的类继承
    /// </summary>
    internal abstract class MappingTranslator
    {
        private string IBM_NAMESPACE = "";
        private string IBM_PREFIX = "";

        public abstract XmlDocument Translate();

        internal IBMTranslateContext GetNewIBMTranslateContext()
        {
            XmlDocument doc = new XmlDocument();
            XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            doc.AppendChild(dec);
            IBMTranslateContext context = new IBMTranslateContext(this.IBM_PREFIX, this.IBM_NAMESPACE, doc);
            return context;
        }
    }
}
