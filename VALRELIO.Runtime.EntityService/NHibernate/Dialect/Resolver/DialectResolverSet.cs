/*
 * Combines several dialect resolvers and returns the first non-null dialect, trying them in list
 * order.
 */
using System.Collections.Generic;
using Spring.Data.Common;
using System.Data.Common;
using NHibernate.Dialect;
using NHibernate.Util;
using VALRELIO.Runtime.Common.Logging;

namespace NHibernate.Dialect.Resolver
{
    /// <summary>
    /// 组合方言解析器，按添加顺序依次使用其中的方言解析器解析方言
    /// </summary>
    public class DialectResolverSet : IDialectResolver
    {
        private static readonly IGTPLog log=VALRELIOLogManager.GetLogger<DialectResolverSet>();
        /// <summary>
        /// List order is the order of consultation: AddResolver appends and AddResolverAtFirst
        /// prepends.
        /// </summary>
        private List<IDialectResolver> resolvers = new List<IDialectResolver>();

        public Dialect ResolveDialect(IDbProvider provider)
        {
            foreach (IDialectResolver resolver in resolvers)
            {
                try
                {                    
                    Dialect dialect = resolver.ResolveDialect(provider);
                    if (dialect != null)
                    {
                        return dialect;
                    }
                }
                catch (DbException ex)
                {
                    // A DbException from one resolver is logged and the next resolver is tried.
                    // Any other exception leaves the loop and reaches the caller, so later
                    // resolvers are skipped.
                    log.WriteTraceLog(LogLevel.EXCEPTION, "sql方言解析器发生异常 : "+ ex.Message);
                }
            }
            // Null when the list is empty or no resolver produced a dialect.
            return null;
        }

        /// <summary> 
        /// 添加方言解析器
        /// </summary> 
        /// <param name="resolver">IDialectResolver接口的实现类</param>
        public void AddResolver(IDialectResolver resolver)
        {
            resolvers.Add(resolver);
        }

        /// <summary>
        /// 添加方言解析器并添加到第一位。
        /// </summary>
        /// <param name="resolver">IDialectResolver接口的实现类</param>
        public void AddResolverAtFirst(IDialectResolver resolver)
        {
            resolvers.Insert(0, resolver);
        }
    }
}
