/*
 * Two sql map loaders that feed statements to the same kind of callback. One generates XML from
 * named-SQL metadata objects; the other reads sql map files embedded in this assembly.
 */
using System;
using VALRELIO.Runtime.NamedSql.Ibatis;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Engine.Visit;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.CodeGen;
using VALRELIO.Runtime.Metadata.Model.NamedSql;

namespace VALRELIO.Runtime.EntityService.Ibatis
{
    /// <summary>
    /// 默认预制查询文件加载器
    /// </summary>
    public class SqlMapLoaderFromMetadataResource : AbstractSqlMapLoader
    {
        /// <summary>
        /// 把预制查询文件转换为流
        /// </summary>
        /// <param name="callback">回调方法</param>
        public override void Load(SqlMapLoadCallback callback)
        {
            // Only NamedSql root objects are visited. The lambda never sets cancel, so every such
            // object is processed.
            MetadataEngineFactory.Engine.VisitObjects((IRootMetadataObject rootObject, ref bool cancel) =>
            {
                INamedSqlInfo sqlInfo = rootObject as INamedSqlInfo;
                // A generator is fetched for each visited object. It may report several
                // statements, and each is passed on with the object's FullName as scope and its
                // own statement id.
                INamedSqlCodeGenerator generator = CodeGeneratorFactory.GetNamedSqlGenerator(MetadataEngineFactory.Engine);
                
                generator.GenerateNamedSqlXml(sqlInfo, (statementId, s) =>
                {
                    callback.Invoke(sqlInfo.FullName, statementId, s);
                });
            }, RootObjectType.NamedSql);
        }
    }
    /// <summary>
    /// 系统内置预制查询文件加载器
    /// </summary>
    public class SqlMapLoaderFromSys : AbstractSqlMapLoader
    {

        /// <summary>
        /// 把预制查询文件转换为流
        /// </summary>
        /// <param name="callback">回调方法</param>
        public override void Load(SqlMapLoadCallback callback)
        {//从系统内置的ibm加载
            //获取当前所在的dll
           var currentAssembly=System.Reflection.Assembly.GetExecutingAssembly();
           // Resource names are compared case-insensitively, so names ending in .ibm.xml or
           // .IBM.XML both qualify. The full resource name is used as both scope and id.
           foreach (var item in currentAssembly.GetManifestResourceNames())
           {
               if (item.EndsWith(".ibm.xml", StringComparison.OrdinalIgnoreCase))
               {
                   // The stream is disposed as soon as the callback returns, so the callback must
                   // read it synchronously.
                   using (var stream = currentAssembly.GetManifestResourceStream(item))
                   {
                       callback.Invoke(item, item, stream);
                   }
               }
           }
        }
    }
}
