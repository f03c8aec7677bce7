/*
 * Holds the XML document, element prefix and namespace used while translating metadata, together
 * with the element that new children are attached to. A child context shares everything except the
 * current element.
 */
using System.Xml;

namespace VALRELIO.Runtime.EntityService.Sql.Meta2IBM.IBM
{
	internal class IBMTranslateContext
	{
        private string _prefix;
        private string _namespace;
        private XmlDocument _document;
        private XmlElement _currentNode;

        public string Prefix
        {
            get { return this._prefix; }
        }

        public string Namespace
        {
            get { return this._namespace; }
        }

        public XmlDocument Document
        {
            get { return this._document; }
        }

        /// <summary>
        /// The current node is whatever the document's root element is at construction time. A
        /// document that holds only its declaration leaves AppendChild with no node to attach to.
        /// </summary>
        internal IBMTranslateContext(string prefix, string ns, XmlDocument document)
            : this(prefix, ns, document, document.DocumentElement)
        {
        }

        private IBMTranslateContext(string prefix, string ns, XmlDocument document, XmlElement currentNode)
        {
            this._prefix = prefix;

            this._namespace = ns;

            this._document = document;

            this._currentNode = currentNode;
        }

        internal IBMTranslateContext(IBMTranslateContext context, XmlElement currentNode)
            : this(context._prefix, context._namespace, context._document, currentNode)
        {
        }

        /// <summary>
        /// Every element created here carries the context's prefix and namespace, so parent and
        /// child contexts produce matching nodes.
        /// </summary>
        public XmlElement CreateElement(string localName)
        {
            return this._document.CreateElement(this._prefix, localName, _namespace);
        }

        public void AppendChild(XmlElement element)
        {
            this._currentNode.AppendChild(element);
        }
	}
}
