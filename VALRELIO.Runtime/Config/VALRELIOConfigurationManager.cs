using System;
using System.IO;
using System.Xml;

namespace VALRELIO.Runtime.Config
{
    /// <summary>
    /// 读取应用目录下的 valrelio.config，每个子元素是一个配置节
    /// </summary>
    public static class VALRELIOConfigurationManager
    {
        public const string ConfigFileName = "valrelio.config";

        static XmlDocument _document;

        public static string AppDirectory
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        static XmlDocument Document
        {
            get
            {
                if (_document == null)
                {
                    string file = Path.Combine(AppDirectory, ConfigFileName);
                    if (!File.Exists(file))
                    {
                        throw new VALRELIOConfigurationException("000001$CONFIG_FILE_NOT_FOUND");
                    }
                    XmlDocument doc = new XmlDocument();
                    try
                    {
                        doc.Load(file);
                    }
                    catch (XmlException e)
                    {
                        throw new VALRELIOConfigurationException(e, "000003$CONFIG_FILE_FORMAT_ERROR");
                    }
                    _document = doc;
                }
                return _document;
            }
        }

        /// <summary>
        /// 返回给定名称的配置节（XmlElement），没有时返回 null
        /// </summary>
        public static object GetSection(string name)
        {
            foreach (XmlNode node in Document.DocumentElement.ChildNodes)
            {
                if (node is XmlElement && node.LocalName == name)
                {
                    return node;
                }
            }
            return null;
        }
    }
}
