/*
 * Carries the state used while building a mapping XML document: the element prefix and namespace,
 * the document, and the element that new children go under. A child context is made from an
 * existing one plus a new current element, and it shares the prefix, namespace and document.
 * CreateElement only creates a detached element in that namespace; AppendChild then attaches it
 * under the current element.
 */
using System.Xml;
using System.Collections;

namespace VALRELIO.Runtime.EntityService.Entity.Meta2HBM.HBM
{
    internal class HBMTranslateContext
    {
        #region Fields
        private string _prefix;
        private string _namespace;
        private XmlDocument _document;
        private XmlElement _currentNode;
        #endregion

        #region Properties
        public string Prefix
        {
            get { return _prefix; }
        }

        public string Namespace
        {
            get { return _namespace; }
        }

        public XmlDocument Document
        {
            get { return _document; }
        }

        public XmlElement CurrentNode
        {
            get { return _currentNode; }
        }

        /// <summary>
        /// Created on first read and kept per context. A child context starts with its own empty
        /// table rather than the parent's.
        /// </summary>
        public Hashtable Data
        {
            get
            {
                if (_data == null)
                {
                    _data = new Hashtable();
                }
                return _data;
            }
        }

        private Hashtable _data;
        #endregion

        #region Constructor

        /// <summary>
        /// Starts at the document's root element, so the document must already have one for
        /// AppendChild to work.
        /// </summary>
        internal HBMTranslateContext(string prefix, string ns, XmlDocument document) :
            this(prefix, ns, document, document.DocumentElement)
        { }

        private HBMTranslateContext(string prefix, string ns, XmlDocument document, XmlElement currentNode)
        {
            _prefix = prefix;
            _namespace =ns;
            _document = document;
            _currentNode = currentNode;
        }
        internal HBMTranslateContext(HBMTranslateContext context, XmlElement currentNode) :
            this(context._prefix, context._namespace, context._document, currentNode)
        {
        }

        #endregion

        public XmlElement CreateElement(string localName)
        {
            return _document.CreateElement(_prefix, localName, _namespace);
        }

        public void AppendChild(XmlElement element)
        {
            _currentNode.AppendChild(element);
        }
    }
}
