/*
 * Reads the importHandlerListener configuration section and exposes its handler entries, each
 * mapping a key to a type name. Instance fetches the raw XML node from the configuration manager
 * once, deserializes it with XmlSerializer, and caches the result in a static field for later
 * calls.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using VALRELIO.Runtime.Config;

namespace VALRELIO.AppFrame.Common
{
    [Serializable, XmlRoot("importHandlerListener", Namespace = "http://www.braletor.com/valrelio/6.0/xsd"),
    Section("importHandlerListener")]
    public class ImportHandlerConfigSection : VALRELIOConfigurationSection
    {
        Handler[] handlers;

        public override string SectionName
        {
            get { return "listener"; }
        }
        public ImportHandlerConfigSection()
        {
            handlers = new Handler[0];
        }
        [XmlArrayItem("handler"), XmlArray("handlers")]
        public Handler[] Handlers
        {
            get { return handlers; }
            set { handlers = value; }
        }

        private static ImportHandlerConfigSection FromXmlElement(XmlElement node)
        {
            // The OuterXml text is deserialized from its root, so the element name and namespace
            // must match the XmlRoot attribute.
            using (StringReader sr = new StringReader(node.OuterXml))
            {
                XmlSerializerFactory fac = new XmlSerializerFactory();
                XmlSerializer sz = fac.CreateSerializer(typeof(ImportHandlerConfigSection));

                try
                {
                    return sz.Deserialize(sr) as ImportHandlerConfigSection;
                }
                catch (Exception e)
                {
                    // Deserialization failures are rethrown as the framework configuration
                    // exception, with the original exception passed in.
                    throw new VALRELIOConfigurationException(e, "000003$CONFIG_FILE_FORMAT_ERROR");
                }
            }
        }
        static ImportHandlerConfigSection _config;
        public static ImportHandlerConfigSection Instance
        {
            get
            {
                if (null == _config)
                {
                    object node = VALRELIOConfigurationManager.GetSection("importHandlerListener");
                    // A missing section returns null without caching, so later calls look it up
                    // again.
                    if (node == null)
                    {
                        return null;
                    }
                    _config = FromXmlElement((XmlElement)node);
                }
                return _config;
            }
        }
    }
    /// <summary>
    /// handle-key is the factory lookup key, and handle-class is the type name resolved at
    /// creation.
    /// </summary>
    [XmlType("handler")]
    public class Handler
    {
        [XmlAttribute("handle-class")]
        public string TypeName { get; set; }

        [XmlAttribute("handle-key")]
        public string Key { get; set; }
    }
}
