/*
 * Base for typed sections; SectionName names the element and is kept out of XML serialization.
 */
using System.Xml.Serialization;

namespace VALRELIO.Runtime.Config
{
    /// <summary>
    /// 配置节基类，子类由 XmlSerializer 从配置节反序列化
    /// </summary>
    public abstract class VALRELIOConfigurationSection
    {
        [XmlIgnore]
        public abstract string SectionName { get; }
    }
}
