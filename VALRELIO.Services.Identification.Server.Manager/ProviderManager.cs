/*
 * Builds, once at construction, the server's registries of additional-code providers, password
 * encoders, data sources, user locators, identification providers and SSO providers. Each registry
 * comes from a ServerConfiguration and is keyed by string. The properties hand out those
 * dictionaries themselves, so changes made through one caller are seen by every other.
 * ProviderObject carries one identification provider's configuration nodes and settings, and can
 * report whether a numbered input step exists.
 */
using System.Collections.Generic;
using System.Xml;
using VALRELIO.Services.Identification.Server.Provider;
using VALRELIO.Services.Identification.Encode;

namespace VALRELIO.Services.Identification.Server.Manager
{
    public class ProviderManager
    {
        #region fields
        private Dictionary<string, IAdditionalCodeProvider> _additionalCodeProviderList;

        private Dictionary<string, IPasswordEncoder> _passwordEncoderList;

        private Dictionary<string, IDataSourceProvider> _dataSourceProviderList;

        private Dictionary<string, IUserLocator> _userLocatorList;

        private Dictionary<string, ProviderObject> _identifyProviderList;

        private Dictionary<string, SSOProviderObject> _ssoProviderList;

        private ServerConfiguration _config;//配置文件
        #endregion

        #region properties
        /// <summary>
        /// Returns the stored dictionary instance itself; IDServerXmlConfigToHtml indexes it by
        /// addCodeType.
        /// </summary>
        public Dictionary<string, IAdditionalCodeProvider> AdditionalCodeProviderList
        {
            get { return _additionalCodeProviderList; }
        }

        public Dictionary<string, IPasswordEncoder> PasswordEncoderList
        {
            get { return _passwordEncoderList; }
        }

        public Dictionary<string, IDataSourceProvider> DataSourceProviderList
        {
            get { return _dataSourceProviderList; }
        }

        public Dictionary<string, ProviderObject> IdentifyProviderList
        {
            get { return _identifyProviderList; }
        }

        public Dictionary<string, SSOProviderObject> SSOProviderList
        {
            get { return _ssoProviderList; }
        }

        public Dictionary<string, IUserLocator> UserLocatorList
        {
            get { return _userLocatorList; }
        }
        #endregion

        /// <summary>
        /// Parses the file into a ServerConfiguration and passes it to the other constructor, so
        /// both paths fill the registries the same way.
        /// </summary>
        public ProviderManager(string configFile)
            : this(new ServerConfiguration(configFile))
        {
        }

        public ProviderManager(ServerConfiguration config)
        {
            _config = config;
            // Each typed registry is read from its own XPath section of the configuration; the
            // identification and SSO registries use dedicated readers.
            _additionalCodeProviderList = _config.GetIdentifyXmlItem<IAdditionalCodeProvider>("/config/additionalCodeProviders");
            _passwordEncoderList = _config.GetIdentifyXmlItem<IPasswordEncoder>("/config/passwordEncoders");
            _dataSourceProviderList = _config.GetIdentifyXmlItem<IDataSourceProvider>("/config/dataSourceProviders");
            _userLocatorList = _config.GetIdentifyXmlItem<IUserLocator>("/config/userLocatorProviders");
            _identifyProviderList = _config.GetIdentifyProvider();
            _ssoProviderList = _config.GetSSOProvider();
        }
    }

    #region ProviderObject
    /// <summary>
    /// Describes one configured identification provider: its input, add-code and config XML nodes,
    /// its provider instance and its identifying settings.
    /// </summary>
    public class ProviderObject
    {
        public XmlNode InputXmlNode { get; set; }

        public XmlNode AddCodeXmlNode { get; set; }

        public XmlNode ConfigXmlNode { get; set; }

        public IIdentifyProvider IdentifyProviderInstance { get; set; }

        public string ProviderName { get; set; }

        public string ProviderID { get; set; }

        public bool NeedIntervention { get; set; }

        public string ProviderClientLib { get; set; }

        public string UserLocatorID { get; set; }

        public string Order { get; set; }

        /// <summary>
        /// True when InputXmlNode has a step whose index numerically equals the argument, whatever
        /// that node's type; InputXmlNode must not be null.
        /// </summary>
        public bool InputStepExists(string inputStepIndex)
        {
            XmlNode StepNode = InputXmlNode.SelectSingleNode("step[@index=number(" + _xpathLiteral(inputStepIndex) + ")]");
            return !(StepNode == null);
        }

        /// <summary>
        /// Searches for addCodeInput under the matching step of InputXmlNode, not AddCodeXmlNode,
        /// and returns false when no step matches.
        /// </summary>
        public bool InputStepAddCodeExists(string inputStepIndex)
        {
            XmlNode StepNode = InputXmlNode.SelectSingleNode("step[@index=number(" + _xpathLiteral(inputStepIndex) + ")]");
            if (StepNode != null && StepNode.NodeType == XmlNodeType.Element)
            {
                XmlNodeList addCodeNodes = StepNode.SelectNodes("addCodeInput");
                return (addCodeNodes != null && addCodeNodes.Count > 0);
            }
            return false;
        }

        /// <summary>
        /// Uses the same quoting rules as the helper in IDServerXmlConfigToHtml.
        /// </summary>
        private static string _xpathLiteral(string value)
        {
            if (value.IndexOf('\'') < 0) return "'" + value + "'";
            if (value.IndexOf('"') < 0) return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }
    }
    #endregion
}
