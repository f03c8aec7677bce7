/*
 * Reports the current thread's UI culture LCID, e.g. 2052 for zh-CN or 1033 for en-US, so the
 * value can differ from thread to thread.
 */
using System.Threading;

namespace VALRELIO.Services.Lang
{
    /// <summary>
    /// 语言上下文：当前用户偏好的语言为当前线程的界面语言
    /// </summary>
    public static class LangContext
    {
        public static int CurrentUserPreferenceLanguageID
        {
            get { return Thread.CurrentThread.CurrentUICulture.LCID; }
        }
    }
}
