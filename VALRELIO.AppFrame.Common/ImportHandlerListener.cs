/*
 * At runtime start, loads the handler section and initializes the factory with it; a missing
 * section is logged as an error and the factory is left uninitialized.
 */
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Core;

namespace VALRELIO.AppFrame.Common
{
    /// <summary>
    /// 导入处理器侦听器
    /// </summary>
    public class ImportHandlerListener : AbstractRuntimeListener
    {
        static IGTPLog logger = VALRELIOLogManager.GetLogger<ImportHandlerListener>();

        public override void OnStart(RuntimeEventArgs e)
        {
            long t = logger.BeginWriteTraceLog(LogLevel.DEBUG, "开始初始化导入处理器");
            //初始化导入处理器
            var config = ImportHandlerConfigSection.Instance;
            if (config != null)
            {
                ImportHandlerFactory.Init(config);
            }
            else
            {
                // The trace opened above is closed here at error level, and the return skips the
                // debug end log.
                logger.EndWriteTraceLog(t, LogLevel.ERROR, "未找到配置文件节点");
                return;
            }
            logger.EndWriteTraceLog(t, LogLevel.DEBUG, "结束初始化导入处理器");
        }
    }
}
