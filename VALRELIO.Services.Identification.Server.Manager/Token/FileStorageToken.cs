/*
 * Writes the unexpired tokens in ServerManager.ActiveTokens to a binary file when Save is called,
 * and restores them on Load. The file sits in a data directory three levels above the application
 * base directory, and the constructor creates that directory if needed. Load adds only unexpired
 * tokens whose IDs are not already active, then deletes the file, so a saved set is restored at
 * most once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Permissions;
using VALRELIO.Services.Identification.User;

namespace VALRELIO.Services.Identification.Server.Manager.Token
{
    internal class FileStorageToken : IStorageToken
    {
        #region fields
        private Hashtable tokens;

        private string path;//临时存放目录默认bin平级的\data\valrelio-default\FileStorage\DataFiles\temp\IDServer\
        #endregion

        #region ctor
        public FileStorageToken()
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks three parents up from the base directory; a base directory fewer than three
            // levels deep makes Parent null and throws here.
            this.path = Path.Combine(directoryInfo.Parent.Parent.Parent.FullName, "data", "valrelio-default", "FileStorage", "DataFiles", "temp", "IDServer", "storagetoken.xml");
            if(!Directory.Exists(Path.GetDirectoryName(path))){
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            }
            // Holds the table returned by ServerManager.ActiveTokens at construction; Save reads
            // it and Load checks keys against it.
            this.tokens = ServerManager.ActiveTokens;
        }
        #endregion

        #region public methods

        /// <summary>
        /// 保存token到临时文件
        /// </summary>
        public void Save()
        {
            log.WriteTraceLog(Runtime.Common.Logging.LogLevel.Debug, "app网站停止,身份认证服务开始保存token");
            List<UserToken> serializetokens = new List<UserToken>();

            if (tokens.Count > 0)
            {
                UserToken token;
                foreach (var item in tokens.Values)
                {
                    // Every value must be a UserToken; any other value makes the cast give null
                    // and the expiry check throw.
                    token = item as UserToken;
                    /*只保存未过期的token*/
                    if (token.TokenTimeOut > DateTime.Now)
                    {
                        serializetokens.Add(token);
                    }
                }
            }
            log.WriteTraceLog(Runtime.Common.Logging.LogLevel.Debug, string.Format("身份认证服务开始保存token，token的总数为{0}", serializetokens.Count));
            // With no unexpired tokens nothing is written, and an existing file is neither
            // overwritten nor removed.
            if (serializetokens.Count > 0) {
                IFormatter bf = new BinaryFormatter();
                // FileMode.Create truncates an existing file, so the file holds only the latest
                // save.
                using (Stream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    bf.Serialize(stream, serializetokens);//序列化对象tokens到文件
                }
            }
            log.WriteTraceLog(Runtime.Common.Logging.LogLevel.Debug, "app网站停止,身份认证服务保存token完毕");
        }

        /// <summary>
        /// 从临时文件回收token
        /// </summary>
        public void Load()
        {
            if (System.IO.File.Exists(path))
            {
                log.WriteTraceLog(Runtime.Common.Logging.LogLevel.Debug, "app网站启动,身份认证服务开始加载token");

                IFormatter bf = new BinaryFormatter();
                FileIOPermission readPermission = new FileIOPermission(FileIOPermissionAccess.Read, path);
                // Throws SecurityException before opening if the caller lacks read permission on
                // the path.
                readPermission.Demand();
                using (FileStream fsRead = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Delete))
                {
                    // An empty file is not deserialized, but it is still deleted below.
                    if (fsRead.Length > 0)
                    {
                        List<UserToken> serializetokens = (List<UserToken>)bf.Deserialize(fsRead);//反序列对象
                        serializetokens.ForEach(item =>
                        {
                            // Hashtable.Add throws on a duplicate key, so IDs already active are
                            // skipped, and tokens that expired while stored are dropped.
                            if (!tokens.ContainsKey(item.TokenID)
                          && item.TokenTimeOut > DateTime.Now)
                            {
                                ServerManager.ActiveTokens.Add(item.TokenID, item);
                            }
                        });
                    }
                }
                // Logs the size of the whole table, including tokens that were present before
                // loading.
                log.WriteTraceLog(Runtime.Common.Logging.LogLevel.Debug, string.Format("app网站启动,身份认证服务加载token完毕，token加载的个数为{0}", tokens.Count));
                // Runs only after deserialization succeeds, so if reading fails the file stays in
                // place.
                File.Delete(path);
            }
        }

        #endregion

        private static readonly Runtime.Common.Logging.IGTPLog log = Runtime.Common.Logging.VALRELIOLogManager.GetLogger(typeof(FileStorageToken));
    }
}
