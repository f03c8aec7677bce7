namespace VALRELIO.Runtime.Core
{
    /// <summary>
    /// 运行时侦听器，在 valrelio.config 的 listeners 节中登记
    /// </summary>
    public abstract class AbstractRuntimeListener
    {
        public virtual void OnStart(RuntimeEventArgs e)
        {
        }

        public virtual void OnRefresh(RuntimeEventArgs e)
        {
        }
    }
}
