/*
 * Reads one named data source from the configuration's dataSources section and returns its type
 * and connection string in an object whose properties only this class sets.
 */
using System.Xml;
using VALRELIO.Runtime.Config;

namespace VALRELIO.Runtime.DataService
{
    /// <summary>
    /// valrelio.config 中 dataSources 节的一个数据源：name、type、connectionString
    /// </summary>
    public class DataSourceConfig
    {
        public string Name { get; private set; }

        public string Type { get; private set; }

        public string ConnectionString { get; private set; }

        /// <summary>
        /// Elements are matched in document order by an exact, case-sensitive comparison of the
        /// name attribute, so with duplicate names the first wins; comments and other non-element
        /// nodes are skipped.
        /// </summary>
        public static DataSourceConfig Get(string name)
        {
            XmlElement section = (XmlElement)VALRELIOConfigurationManager.GetSection("dataSources");
            if (section != null)
            {
                foreach (XmlNode node in section.ChildNodes)
                {
                    XmlElement element = node as XmlElement;
                    if (element != null && element.GetAttribute("name") == name)
                    {
                        return new DataSourceConfig
                        {
                            Name = name,
                            Type = element.GetAttribute("type"),
                            ConnectionString = element.GetAttribute("connectionString")
                        };
                    }
                }
            }
            // Thrown both when the section is absent and when no element matches.
            throw new VALRELIOConfigurationException("000004$DATASOURCE_NOT_FOUND:" + name);
        }
    }
}
