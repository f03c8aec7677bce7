/*
 * Translates entity metadata into iBATIS sql map documents and passes each one to the loader
 * callback through a single reused memory stream.
 */
using System;
using VALRELIO.Runtime.NamedSql.Ibatis;
using VALRELIO.Runtime.EntityService.Sql.Meta2IBM;
using System.Xml;
using System.IO;

namespace VALRELIO.Runtime.EntityService.Ibatis
{
    /// <summary>
    /// 预制查询文件加载器。将从实体元数据转换得到的映射文档中加载
    /// </summary>
    public class SqlMapLoaderFromEntity : AbstractSqlMapLoader
    {
        public override void Load(SqlMapLoadCallback callback)
        {
            XmlDocument[] ibmDocumentList = new Metadata2IbmTranslator().Translate();
            // One stream with 1 MiB initial capacity is shared by all documents. It is rewound
            // before each callback and emptied afterwards, so the callback must finish reading it
            // before it returns.
            Stream ms = new MemoryStream(1048576);//1M内存buffer
            Array.ForEach(ibmDocumentList, ibmDoc =>
            {
                ibmDoc.Save(ms);

                ms.Position = 0;
                // Every translated document must contain sqlMap/alias/typeAlias/@type; its value
                // serves as both the scope and the id.
                string statementScope = ibmDoc.SelectSingleNode("sqlMap/alias/typeAlias/@type").Value;
                callback.Invoke(statementScope, statementScope, ms);
                //重置流
                ms.SetLength(0);
            });
        }
    }
}
