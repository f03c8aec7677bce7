/*
 * XmlSerializer mapping for the system section: the appSettings element holds add elements whose
 * key and value attributes fill AppSetting objects.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VALRELIO.Runtime.Config.Runtime
{
    /// <summary>
    /// valrelio.config 的 system 节：&lt;system&gt;&lt;appSettings&gt;&lt;add key value/&gt;&lt;/appSettings&gt;&lt;/system&gt;
    /// </summary>
    [XmlRoot("system", Namespace = "http://www.braletor.com/valrelio/6.0/xsd")]
    public class SystemConfigSection : VALRELIOConfigurationSection
    {
        public override string SectionName
        {
            get { return "system"; }
        }

        [XmlArray("appSettings")]
        [XmlArrayItem("add")]
        public AppSettingCollection AppSettings { get; set; }
    }

    public class AppSettingCollection : List<AppSetting>
    {
        public AppSetting this[string key]
        {
            // Returns the first setting with an exactly equal key, or null when none matches;
            // later duplicates of a key are never returned.
            get { return Find(setting => setting.Key == key); }
        }
    }

    public class AppSetting
    {
        [XmlAttribute("key")]
        public string Key { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }
    }
}
