/*
 * Loads valrelio.config from the application base directory on first use and keeps the parsed
 * document for the life of the process, so later edits to the file aren't seen. Sections are the
 * root's child elements, looked up by local name. The system properties read attributes of the
 * system section.
 */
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

        /// <summary>
        /// 是否集成部署（system 节的 integration 特性）
        /// </summary>
        public static bool IsIntegration
        {
            // The comparison is exact and case-sensitive: only the attribute text "true" enables
            // it, and a missing section or attribute gives false.
            get { return SystemAttribute("integration") == "true"; }
        }

        /// <summary>
        /// 集成部署时的 VALRELIO 目录（system 节的 valrelioDirectory 特性）
        /// </summary>
        public static string VALRELIODirectory
        {
            get { return SystemAttribute("valrelioDirectory"); }
        }

        /// <summary>
        /// 产品编码（system 节的 productCode 特性）
        /// </summary>
        public static string ProductCode
        {
            get { return SystemAttribute("productCode"); }
        }

        static string SystemAttribute(string name)
        {
            XmlElement section = GetSection("system") as XmlElement;
            // Null both when there is no system section and when the attribute is absent, so
            // callers can tell absence apart from an empty value.
            return section == null || !section.HasAttribute(name) ? null : section.GetAttribute(name);
        }

        static XmlDocument Document
        {
            get
            {
                if (_document == null)
                {
                    string file = Path.Combine(AppDirectory, ConfigFileName);
                    // A missing file throws code 000001, and a malformed file throws 000003
                    // wrapping the XmlException. Neither case caches anything, so the next access
                    // tries loading again.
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
                // Matches on local name only, ignoring any namespace prefix, and returns the first
                // match when names repeat; text and comment nodes are skipped.
                if (node is XmlElement && node.LocalName == name)
                {
                    return node;
                }
            }
            return null;
        }
    }
}
