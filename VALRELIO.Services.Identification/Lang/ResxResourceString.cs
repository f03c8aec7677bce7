/*
 * Lookups use a ResourceManager bound to the assembly defining this class, falling back from the
 * thread's UI culture to parent and neutral resources; an unknown base name throws
 * MissingManifestResourceException at lookup.
 */
using System.Resources;

namespace VALRELIO.Services.Lang
{
    /// <summary>
    /// 按资源基名读取本程序集中的 resx 字符串资源（当前界面语言），没有该键时返回 null
    /// </summary>
    public class ResxResourceString
    {
        private readonly ResourceManager _resourceManager;

        public ResxResourceString(string baseName)
        {
            _resourceManager = new ResourceManager(baseName, typeof(ResxResourceString).Assembly);
        }

        public string this[string key]
        {
            get { return _resourceManager.GetString(key); }
        }
    }
}
