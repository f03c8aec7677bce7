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
        private XmlDocument _configDoc;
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
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(gtpconfigFile);
                    XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xmlDoc.NameTable);
                    namespaceManager.AddNamespace("ns", xmlDoc.DocumentElement.NamespaceURI);
                    XmlNodeList xmlList = xmlDoc.DocumentElement.SelectNodes("ns:*", namespaceManager);
                    foreach (XmlElement e in xmlList)
                    {
                        if (e.Name == "system")
                        {
                            using (StringReader reader = new StringReader(e.OuterXml))
                            {
                                System.Xml.Serialization.XmlSerializerFactory serializerFactory = new System.Xml.Serialization.XmlSerializerFactory();
                                System.Xml.Serialization.XmlSerializer serializer = serializerFactory.CreateSerializer(typeof(VALRELIO.Runtime.Config.Runtime.SystemConfigSection));
                                VALRELIO.Runtime.Config.Runtime.SystemConfigSection systemConfigSection = serializer.Deserialize(reader) as  VALRELIO.Runtime.Config.Runtime.SystemConfigSection;

                                return systemConfigSection;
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

        private string _idServerPlatID = string.Empty;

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


        public int TokenTimeOut
        {
            get
            {
                
                XmlAttribute ta = _configDoc.DocumentElement.Attributes["tokenTimeOut"];

                if (ta != null)
                {
                    return System.Convert.ToInt32(ta.Value);
                }
                else
                {
                    return 120;
                }
                

            }
        }


        public bool GxtAutoLogin
        {
            get
            {
                XmlAttribute ta = _configDoc.DocumentElement.Attributes["gxtAutoLogin"];
                if (ta != null)
                {
                    return ta.Value.Equals("true",StringComparison.CurrentCultureIgnoreCase);
                }
                else
                {
                    return true;
                }

            }
        }
        public bool UserCodeCaseInsensitive
        {
            get
            {
                XmlAttribute ta = _configDoc.DocumentElement.Attributes["userCodeCaseInsensitive"];
                if (ta != null)
                {
                    return ta.Value.Equals("true", StringComparison.CurrentCultureIgnoreCase);
                }
                else
                {
                    return true;
                }

            }
        }

        public int ValrelioClientHostPort
        {
            get
            {
                int rvport = 21855;
                XmlAttribute ta = _configDoc.DocumentElement.Attributes["ValrelioClientHostPort"];
                int port;
                if (ta != null && int.TryParse(ta.Value, out port))
                {
                    rvport = port;
                }
                return rvport;
            }
        }

        public ServerConfiguration(string configFile)
        {
            _configDoc = new XmlDocument();
            _configDoc.XmlResolver = null;
            _configDoc.Load(configFile);
        }

        public XmlNode SelectSingleNode(string xpath)
        {
            return _configDoc.SelectSingleNode(xpath);
        }

        public Dictionary<string, T> GetIdentifyXmlItem<T>(string xpath)
        {
            Dictionary<string, T> fhDictionary = new Dictionary<string, T>();
            XmlNode fhItemNode = _configDoc.SelectSingleNode(xpath);

            if (fhItemNode != null)
            {
                foreach (XmlNode item in fhItemNode.ChildNodes)
                {
                    if (item.NodeType == XmlNodeType.Element && item.Attributes["class"] != null)
                    {
                        string fhClassName = item.Attributes["class"].Value;
                        Type typeFhClass = Type.GetType(fhClassName);

                        if (typeFhClass != null)
                        {
                            T fhInstance = (T)Activator.CreateInstance(typeFhClass);
                            fhDictionary.Add(item.Attributes["id"].Value, fhInstance);
                        }
                        else
                        {
                            throw new IdServerException("000001$REFLECT_FAILURE", fhClassName);
                        }
                    }


                }
            }
            return fhDictionary;
        }

        public Dictionary<string, SSOProviderObject> GetWindowAuthProvider()
        {
            Dictionary<string, SSOProviderObject> fhDictionary = new Dictionary<string, SSOProviderObject>();

            XmlNode fhItemNode = _configDoc.SelectSingleNode("/config/singleSignOnProviders");

            if (fhItemNode != null)
            {
                foreach (XmlNode item in fhItemNode.ChildNodes)
                {
                    SSOProviderObject p = new SSOProviderObject();

                    if (item.NodeType == XmlNodeType.Element)
                    {
                        p.Enable = Convert.ToBoolean(item.Attributes["enabled"].Value);
                        p.ID = item.Attributes["id"].Value;

                        if (item.Attributes["class"] != null)
                        {
                            string fhClassName = item.Attributes["class"].Value;
                            Type typeFhClass = Type.GetType(fhClassName);

                            if (typeFhClass != null)
                            {
                                p.SSOProvider = (Server.Identify.ISSOProvider)Activator.CreateInstance(typeFhClass);                                
                            }
                            else
                            {
                                throw new IdServerException("000001$REFLECT_FAILURE", fhClassName);
                            }
                        }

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

                        fhDictionary.Add(p.ID, p);
                    }
                }
            }

            return fhDictionary;
        }

        public Dictionary<string, ProviderObject> GetIdentifyProvider()
        {
            Dictionary<string, ProviderObject> fhDictionary = new Dictionary<string, ProviderObject>();

            XmlNode fhItemNode = _configDoc.SelectSingleNode("/config/identifyProviders");

            if (fhItemNode != null)
            {
                foreach (XmlNode item in fhItemNode.ChildNodes)
                {
                    ProviderObject instancemge = new ProviderObject();

                    if (item.NodeType == XmlNodeType.Element && Convert.ToBoolean(item.Attributes["enabled"].Value))
                    {
                        if (item.Attributes["class"] != null)
                        {
                            string fhClassName = item.Attributes["class"].Value;
                            Type typeFhClass = Type.GetType(fhClassName);

                            if (typeFhClass != null)
                            {
                            	instancemge.IdentifyProviderInstance = (Server.Provider.IIdentifyProvider)Activator.CreateInstance(typeFhClass);
                            }
                            else
                            {
                                throw new IdServerException("000001$REFLECT_FAILURE",fhClassName);
                            }
                        }

						XmlNode addCodeXmlNode = item.SelectSingleNode("addCode");
						instancemge.AddCodeXmlNode = addCodeXmlNode;
					    XmlNode configXmlNode = item.SelectSingleNode("config");
						instancemge.ConfigXmlNode = configXmlNode;
					    XmlNode inputXmlNode = item.SelectSingleNode("steps");
						instancemge.InputXmlNode = inputXmlNode;
						instancemge.ProviderName =item.Attributes["name"].Value;
						instancemge.NeedIntervention = Convert.ToBoolean(item.Attributes["needIntervention"].Value);
						instancemge.ProviderID =item.Attributes["id"].Value;
					    if (item.Attributes["userLocator"] != null)
					    {
					        instancemge.UserLocatorID = item.Attributes["userLocator"].Value;
					    }
                        instancemge.ProviderClientLib = item.Attributes["providerClientLib"].Value;
						instancemge.Order = item.Attributes["order"].Value;
                        fhDictionary.Add(item.Attributes["id"].Value,instancemge);
                    }
                }
            }

            return fhDictionary;
        }
    }
}
