/*
 * Holds the single metadata engine shared by the process, built on first access from the directory
 * named in the metadata configuration section, and declares the visitor contract used to walk root
 * objects.
 */
using System.IO;
using System.Xml;
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.Runtime.Metadata.Engine
{
    /// <summary>
    /// 访问元数据根对象的回调，cancel 置为 true 时停止访问
    /// </summary>
    public delegate void MetadataObjectVisitor(IRootMetadataObject rootObject, ref bool cancel);

    public interface IMetadataEngine
    {
        void VisitObjects(MetadataObjectVisitor visitor, RootObjectType objectType);

        T TryGetObject<T>(string fullName) where T : class, IRootMetadataObject;

        bool HasObject(string fullName);
    }

    /// <summary>
    /// 元数据引擎工厂：引擎从 valrelio.config 的 metadata 节指定的目录加载元数据文件
    /// </summary>
    public static class MetadataEngineFactory
    {
        private static readonly object _lock = new object();
        private static IMetadataEngine _engine;

        public static IMetadataEngine Engine
        {
            get
            {
                // Check and creation both run under the lock, so concurrent first readers build
                // only one engine; every later read still takes the lock.
                lock (_lock)
                {
                    if (_engine == null)
                    {
                        XmlElement section = (XmlElement)VALRELIOConfigurationManager.GetSection("metadata");
                        if (section == null)
                        {
                            // The field stays null after a failure, so the next access tries
                            // again.
                            throw new VALRELIOMetadataException("000001$METADATA_SECTION_NOT_FOUND");
                        }
                        // Path.Combine resolves the directory against the application directory;
                        // an absolute directory value replaces it.
                        _engine = new MetadataEngine(Path.Combine(VALRELIOConfigurationManager.AppDirectory, section.GetAttribute("directory")));
                    }
                    return _engine;
                }
            }
        }
    }
}
