/*
 * Gives each thread its own RequestContext, created on first read; because it is ThreadStatic, a
 * value set on one thread is invisible on others and stays until replaced.
 */
using System;

namespace VALRELIO.Runtime.Common.Context
{
    /// <summary>
    /// 请求上下文：当前线程所处理请求的业务组件名
    /// </summary>
    public class RequestContext
    {
        public string BizComponentName { get; set; }
    }

    public static class DataContextManager
    {
        [ThreadStatic]
        private static RequestContext _requestContext;

        public static RequestContext RequestContext
        {
            get { return _requestContext ?? (_requestContext = new RequestContext()); }
        }
    }
}
