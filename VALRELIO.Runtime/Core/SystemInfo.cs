/*
 * Lazily built singleton that reads the system section's cultures and debug attributes once;
 * configuration changes made later aren't picked up.
 */
using System.Globalization;
using System.Xml;
using VALRELIO.Runtime.Config;

namespace VALRELIO.Runtime.Core
{
    /// <summary>
    /// 系统信息：valrelio.config 的 system 节，cultures 特性为以逗号分隔的语言版本（如 zh_CN,en_US），
    /// debug 特性为调试模式
    /// </summary>
    public class SystemInfo
    {
        private static SystemInfo _instance;

        private SystemInfo()
        {
            XmlElement section = VALRELIOConfigurationManager.GetSection("system") as XmlElement;
            string cultures = section == null ? "" : section.GetAttribute("cultures");
            // Entries are split on commas as written, without trimming. Without the attribute or
            // section, the single entry is the current UI culture with '-' replaced by '_', e.g.
            // zh-CN becomes zh_CN.
            SupportedCultureKeys = cultures.Length > 0 ? cultures.Split(',')
                : new[] { CultureInfo.CurrentUICulture.Name.Replace('-', '_') };
            ApplicationDebugMode = section != null && section.GetAttribute("debug") == "true";
        }

        public static SystemInfo Instance
        {
            get { return _instance ?? (_instance = new SystemInfo()); }
        }

        public string[] SupportedCultureKeys { get; private set; }

        /// <summary>
        /// 当前语言版本：当前界面语言在支持之列时取它，否则取第一个
        /// </summary>
        public string CurrentCultureKey
        {
            get
            {
                string current = CultureInfo.CurrentUICulture.Name.Replace('-', '_');
                // Example: with supported {zh_CN, en_US}, UI culture en-US gives en_US, while
                // fr-FR falls back to zh_CN.
                return System.Array.IndexOf(SupportedCultureKeys, current) >= 0 ? current : SupportedCultureKeys[0];
            }
        }

        public bool ApplicationDebugMode { get; private set; }
    }
}
