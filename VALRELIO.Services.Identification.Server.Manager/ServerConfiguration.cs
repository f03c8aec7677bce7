/*
 * Reads identification server settings from an XML file that the constructor loads, and exposes
 * the root element's attributes as typed properties with built-in defaults. The static path
 * property and the private helper both locate files from the application base directory, choosing
 * a layout by the name of its parent directory. The provider methods walk child elements of fixed
 * or caller-given nodes, create objects from the type names in their "class" attributes, and key
 * the results by "id". The platform ID comes from a separate valrelio.config file, read through
 * XmlSerializer and cached once non-empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Security.Permissions;
using VALRELIO.Services.Identification.IdException;
 

namespace VALRELIO.Services.Identification.Server.Manager
{
    public class ServerConfiguration
    {
        /// <summary>
        /// Set only by the constructor; every attribute property and provider method queries this
        /// document afresh on each call.
        /// </summary>
        private XmlDocument _configDoc;
        /// <summary>
        /// Static and independent of any loaded document. Example: base directory
        /// C:\x\idserver\bin\ has parent "idserver", giving C:\x\idserver\IDServer.config. Returns
        /// an empty string when the base directory does not exist.
        /// </summary>
        public static string IDServerConfigFile
        {
            get
            {
                string configFile = string.Empty;
                DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                if (d.Exists)
                {
                    DirectoryInfo sd = d.Parent;
                    string name = sd.Name;
                    if (name.Equals("idserver", StringComparison.CurrentCultureIgnoreCase))
                    {
                        configFile = Path.Combine(sd.FullName, "IDServer.config");
                    }
                    else if (name.Equals("valrelio-default", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Goes two levels above the parent. Example: D:\a\b\valrelio-default\bin
                        // gives D:\a\services\IDServer\IDServer.config.
                        configFile = Path.Combine(sd.Parent.Parent.FullName, "services", "IDServer", "IDServer.config");
                    }
                    else
                    {
                        configFile = Path.Combine(d.FullName, "IDServer.config");
                    }
                }

                return configFile;
                
            }
        }

        /// <summary>
        /// Uses the same parent-name rules as IDServerConfigFile, but both named layouts resolve to
        /// the parent's grandparent. Example: C:\x\y\idserver\bin gives C:\x\valrelio.config; any
        /// other parent name looks in the base directory itself.
        /// </summary>
        private string _getValrelioConfigFile()
        {
            string configFile = string.Empty;
            DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            if (d.Exists)
            {
                DirectoryInfo sd = d.Parent;
                string name = sd.Name;
                if (name.Equals("idserver", StringComparison.CurrentCultureIgnoreCase))
                {
                    configFile = Path.Combine(sd.Parent.Parent.FullName, "valrelio.config");
                }
                else if (name.Equals("valrelio-default", StringComparison.CurrentCultureIgnoreCase))
                {
                    configFile = Path.Combine(sd.Parent.Parent.FullName, "valrelio.config");
                }
                else
                {
                    configFile = Path.Combine(d.FullName, "valrelio.config");
                }
            }
            return configFile;
        }

        /// <summary>
        /// Returns the first root child named "system", deserialized as SystemConfigSection, or
        /// null when the file is absent or has no such element. Any failure, including the
        /// permission demand, a parse error or a deserialization error, is rethrown as
        /// IdServerException carrying only the inner message.
        /// </summary>
        private VALRELIO.Runtime.Config.Runtime.SystemConfigSection loadValrelioSystemConfiguration()
        {
            try
            {
                string gtpconfigFile = _getValrelioConfigFile();
                FileIOPermission permission = new FileIOPermission(FileIOPermissionAccess.Read, gtpconfigFile);
                permission.Demand();
                if (File.Exists(gtpconfigFile))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, external DTDs and entities referenced by the file are not
                    // fetched while loading.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(gtpconfigFile);
                    XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xmlDoc.NameTable);
                    // XPath 1.0 has no default namespace, so an unprefixed "*" would miss children
                    // in the root's namespace; binding "ns" to that URI lets "ns:*" match them.
                    namespaceManager.AddNamespace("ns", xmlDoc.DocumentElement.NamespaceURI);
                    XmlNodeList xmlList = xmlDoc.DocumentElement.SelectNodes("ns:*", namespaceManager);
                    foreach (XmlElement e in xmlList)
                    {
                        // Name is the qualified name, so a prefixed element such as "x:system"
                        // does not match.
                        if (e.Name == "system")
                        {
                            using (StringReader reader = new StringReader(e.OuterXml))
                            {
                                System.Xml.Serialization.XmlSerializerFactory serializerFactory = new System.Xml.Serialization.XmlSerializerFactory();
                                System.Xml.Serialization.XmlSerializer serializer = serializerFactory.CreateSerializer(typeof(VALRELIO.Runtime.Config.Runtime.SystemConfigSection));
                                return serializer.Deserialize(reader) as VALRELIO.Runtime.Config.Runtime.SystemConfigSection;
                            }
                        }
                    }
                }

                return null;

            }
            catch (Exception ex)
            {
                throw new IdServerException("000002$CONFIG_FILE_NOT_EXISTS", ex.Message);
            }
        }

        /// <summary>
        /// Empty means not yet loaded; see IDServerPlatID.
        /// </summary>
        private string _idServerPlatID = string.Empty;

        /// <summary>
        /// Lazy: while the cached value is empty, each access reloads valrelio.config. A null
        /// config or a null PlatID value leaves it empty, so later calls try again.
        /// </summary>
        public string IDServerPlatID
        {
            get
            {
                if (string.IsNullOrEmpty(_idServerPlatID))
                {
                    VALRELIO.Runtime.Config.Runtime.SystemConfigSection config = loadValrelioSystemConfiguration();
                    if (config != null)
                    {
                        _idServerPlatID = config.AppSettings["PlatID"].Value ?? string.Empty;
                    }
                }

                return _idServerPlatID;
            }
        }


        /// <summary>
        /// Returns 120 when the attribute is absent. A present but non-numeric value makes
        /// Convert.ToInt32 throw FormatException rather than fall back.
        /// </summary>
        public int TokenTimeOut
        {
            get
            {
                
                XmlAttribute attribute = _configDoc.DocumentElement.Attributes["tokenTimeOut"];

                if (attribute != null)
                {
                    return System.Convert.ToInt32(attribute.Value);
                }
                else
                {
                    return 120;
                }
                

            }
        }


        /// <summary>
        /// Defaults to true when absent. When present, only "true" in any letter case gives true,
        /// so "yes" or "1" gives false.
        /// </summary>
        public bool GxtAutoLogin
        {
            get
            {
                XmlAttribute attribute = _configDoc.DocumentElement.Attributes["gxtAutoLogin"];
                if (attribute != null)
                {
                    return attribute.Value.Equals("true",StringComparison.CurrentCultureIgnoreCase);
                }
                else
                {
                    return true;
                }

            }
        }
        /// <summary>
        /// Follows the same rule as GxtAutoLogin: missing means true, and only a case-insensitive
        /// "true" counts as true.
        /// </summary>
        public bool UserCodeCaseInsensitive
        {
            get
            {
                XmlAttribute attribute = _configDoc.DocumentElement.Attributes["userCodeCaseInsensitive"];
                if (attribute != null)
                {
                    return attribute.Value.Equals("true", StringComparison.CurrentCultureIgnoreCase);
                }
                else
                {
                    return true;
                }

            }
        }

        /// <summary>
        /// Unlike TokenTimeOut, a value that fails to parse falls back to the default. Example:
        /// "abc" gives 21855, and "9000" gives 9000.
        /// </summary>
        public int ValrelioClientHostPort
        {
            get
            {
                int rvport = 21855;
                XmlAttribute attribute = _configDoc.DocumentElement.Attributes["ValrelioClientHostPort"];
                int port;
                if (attribute != null && int.TryParse(attribute.Value, out port))
                {
                    rvport = port;
                }
                return rvport;
            }
        }

        /// <summary>
        /// Loads eagerly, so a missing or malformed file throws here. Without this load, every
        /// other instance member would fail on a null document.
        /// </summary>
        public ServerConfiguration(string configFile)
        {
            _configDoc = new XmlDocument();
            _configDoc.XmlResolver = null;
            _configDoc.Load(configFile);
        }

        /// <summary>
        /// Passes the XPath straight to the loaded document and returns null when nothing matches.
        /// </summary>
        public XmlNode SelectSingleNode(string xpath)
        {
            return _configDoc.SelectSingleNode(xpath);
        }

        /// <summary>
        /// Children without a "class" attribute and non-element nodes are skipped. Type.GetType
        /// needs an assembly-qualified name unless the type is in the calling assembly or mscorlib.
        /// An unresolved name throws IdServerException, and a type that is not a T throws
        /// InvalidCastException at the cast. Each element needs an "id", and a repeated id makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        public Dictionary<string, T> GetIdentifyXmlItem<T>(string xpath)
        {
            Dictionary<string, T> items = new Dictionary<string, T>();
            XmlNode itemsNode = _configDoc.SelectSingleNode(xpath);

            if (itemsNode != null)
            {
                foreach (XmlNode item in itemsNode.ChildNodes)
                {
                    if (item.NodeType == XmlNodeType.Element && item.Attributes["class"] != null)
                    {
                        string className = item.Attributes["class"].Value;
                        Type classType = Type.GetType(className);

                        if (classType != null)
                        {
                            // Activator.CreateInstance requires a public parameterless
                            // constructor.
                            T instance = (T)Activator.CreateInstance(classType);
                            items.Add(item.Attributes["id"].Value, instance);
                        }
                        else
                        {
                            throw new IdServerException("000001$REFLECT_FAILURE", className);
                        }
                    }


                }
            }
            return items;
        }

        /// <summary>
        /// Unlike GetIdentifyProvider, disabled entries are kept, with Enable set to false.
        /// "enabled" and "id" are required on every element. The "class" attribute is optional;
        /// without it, SSOProvider keeps its default.
        /// </summary>
        public Dictionary<string, SSOProviderObject> GetSSOProvider()
        {
            Dictionary<string, SSOProviderObject> providers = new Dictionary<string, SSOProviderObject>();

            XmlNode providersNode = _configDoc.SelectSingleNode("/config/singleSignOnProviders");

            if (providersNode != null)
            {
                foreach (XmlNode item in providersNode.ChildNodes)
                {
                    SSOProviderObject p = new SSOProviderObject();

                    // Comments and whitespace nodes among the children are skipped here, so the
                    // object created above for them is discarded.
                    if (item.NodeType == XmlNodeType.Element)
                    {
                        // Convert.ToBoolean accepts "true" or "false" in any case; any other text
                        // throws FormatException.
                        p.Enable = Convert.ToBoolean(item.Attributes["enabled"].Value);
                        p.ID = item.Attributes["id"].Value;

                        if (item.Attributes["class"] != null)
                        {
                            string className = item.Attributes["class"].Value;
                            Type classType = Type.GetType(className);

                            if (classType != null)
                            {
                                p.SSOProvider = (Server.Identify.ISSOProvider)Activator.CreateInstance(classType);                                
                            }
                            else
                            {
                                throw new IdServerException("000001$REFLECT_FAILURE", className);
                            }
                        }

                        // The optional config child and each of its attributes may be missing;
                        // missing values leave the object's defaults unchanged.
                        XmlNode node = item.SelectSingleNode("config");
                        if (node != null)
                        {
                            if (node.Attributes["domainName"] != null)
                            {
                                p.DomainName = node.Attributes["domainName"].Value;
                            }
                            if (node.Attributes["forceWindowsAuth"] != null)
                            {
                                p.IsForceWindowAuth = Convert.ToBoolean(node.Attributes["forceWindowsAuth"].Value);
                            }
                            if (node.Attributes["enableAdminLogin"] != null)
                            {
                                p.IsEnableAdminLogin = Convert.ToBoolean(node.Attributes["enableAdminLogin"].Value);
                            }
                        }

                        providers.Add(p.ID, p);
                    }
                }
            }

            return providers;
        }

        /// <summary>
        /// Only elements whose "enabled" attribute is true are returned, keyed by "id". A repeated
        /// id throws ArgumentException.
        /// </summary>
        public Dictionary<string, ProviderObject> GetIdentifyProvider()
        {
            Dictionary<string, ProviderObject> providers = new Dictionary<string, ProviderObject>();

            XmlNode providersNode = _configDoc.SelectSingleNode("/config/identifyProviders");

            if (providersNode != null)
            {
                foreach (XmlNode item in providersNode.ChildNodes)
                {
                    ProviderObject provider = new ProviderObject();

                    // Short-circuit order matters: non-element nodes are rejected before their
                    // Attributes, which are null for comments, are read.
                    if (item.NodeType == XmlNodeType.Element && Convert.ToBoolean(item.Attributes["enabled"].Value))
                    {
                        if (item.Attributes["class"] != null)
                        {
                            string className = item.Attributes["class"].Value;
                            Type classType = Type.GetType(className);

                            if (classType != null)
                            {
                                provider.IdentifyProviderInstance = (Server.Provider.IIdentifyProvider)Activator.CreateInstance(classType);
                            }
                            else
                            {
                                throw new IdServerException("000001$REFLECT_FAILURE",className);
                            }
                        }

                        // Each of these child nodes is null when the element lacks it.
                        provider.AddCodeXmlNode = item.SelectSingleNode("addCode");
                        provider.ConfigXmlNode = item.SelectSingleNode("config");
                        provider.InputXmlNode = item.SelectSingleNode("steps");
                        // "name", "needIntervention", "id", "providerClientLib" and "order" are
                        // required. Only "userLocator" is optional. Order is stored as the raw
                        // string, unparsed.
                        provider.ProviderName =item.Attributes["name"].Value;
                        provider.NeedIntervention = Convert.ToBoolean(item.Attributes["needIntervention"].Value);
                        provider.ProviderID =item.Attributes["id"].Value;
					    if (item.Attributes["userLocator"] != null)
					    {
                            provider.UserLocatorID = item.Attributes["userLocator"].Value;
					    }
                        provider.ProviderClientLib = item.Attributes["providerClientLib"].Value;
                        provider.Order = item.Attributes["order"].Value;
                        providers.Add(item.Attributes["id"].Value,provider);
                    }
                }
            }

            return providers;
        }
    }
}
