/*
 * Chooses the NHibernate SQL dialect, either from the hibernate.dialect setting or by asking a
 * chain of resolvers that inspect the database. The chain is static and shared. The static
 * constructor puts StandardDialectResolver in it, and RegisterDialectResolver inserts further
 * resolvers in front. As a result the most recently registered resolver is consulted first and the
 * standard one last. BuildDialect with a provider falls back to the chain only when no dialect is
 * configured.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using VALRELIO.Runtime.Core.Databases;
using NHibernate.Util;
using VALRELIO.Runtime.Metadata.Model;
using NHibernate.Dialect.Resolver;
using VALRELIO.Runtime.Common.Logging;

namespace NHibernate.Dialect.Resolver
{
    /// <summary>
    /// 方言解析器工厂，主要提供两种方法，一种是根据数据源提供器解析方言，另一种是根据hibernate的配置参数解析方言，同时提供动态注册方言解析器的功能。<br/>
    /// 可参考方言解析器：<see cref="T:NHibernate.Dialect.Resolver.DialectResolverSet"/> <see cref="T:NHibernate.Dialect.Resolver.StandardDialectResolver"/> <see cref="T:NHibernate.Dialect.Resolver.AbstractDialectResolver"/>
    /// </summary>
    public class DialectFactory
    {
        private static readonly IGTPLog log = VALRELIOLogManager.GetLogger<DialectFactory>();
        /// <summary>
        /// Shared by every call in the process; its list order is the order in which resolvers are
        /// consulted.
        /// </summary>
        private static DialectResolverSet DIALECT_RESOLVERS = new DialectResolverSet(); //静态方言解析器集合

        static DialectFactory()
        {
            #region 生成默认的方言解析器

            DIALECT_RESOLVERS.AddResolver(new StandardDialectResolver());

            #endregion
        }

        /// <summary>
        /// 动态注册方言解析器
        /// </summary>
        /// <param name="resolverName">解析器名称可以是完整类型名，或是类型+程序集名称</param>
        internal static void RegisterDialectResolver(string resolverName)
        {
            System.Type resolverClass = null;
            try
            {
                // The name may be a full type name or a type plus assembly name. The type needs a
                // public parameterless constructor and must implement IDialectResolver.
                resolverClass = NHibernate.Util.ReflectHelper.ClassForName(resolverName);
                IDialectResolver resolver = (IDialectResolver)Activator.CreateInstance(resolverClass);
                /**
                 * 动态注册的方言解析器添加到第一位，是为了这样的特性！
                 * 如果后续nhibernate get出来的方言不准确merge无法执行sql且没有错误提示！
                 * 现在当出现这个情况时可手动注册方言解析器，将它添加到第一位，且解析的方言准确即可解决
                 * */
                DIALECT_RESOLVERS.AddResolverAtFirst(resolver);
            }
            catch (System.TypeLoadException)
            {
                log.WriteTraceLog(LogLevel.EXCEPTION, "未找到给定名称的sql方言解析类: " + resolverName);
                // An unknown type name is logged and ignored, leaving the chain unchanged.
                return;
            }
            catch (Exception e)
            {
                // Any other failure, such as a missing constructor or a type that is not a
                // resolver, is also only logged. Because every exception is caught, registration
                // never throws to its caller.
                log.WriteTraceLog(LogLevel.EXCEPTION, "不能创建给定方言解析类的实例：【" + (resolverClass != null ? resolverClass.FullName : resolverName) + "】。原因是: " + e.Message);
            }
        }

        /// <summary>
        /// 通过配置属性和数据库提供器来创建方言
        /// </summary>
        /// <param name="properties"></param>
        /// <param name="provider"></param>
        /// <returns></returns>
        public static Dialect BuildDialect(IDictionary<string, string> properties, IGTPDbProvider provider)
        {
            // A configured hibernate.dialect always wins over database inspection; the provider is
            // used only when the key is absent.
            if (!properties.ContainsKey(NHibernate.Cfg.Environment.Dialect))
            {
                return DetermineDialect(provider);
            }
            else
            {
                return Dialect.GetDialect(properties);
            }
        }

        /// <summary>
        /// 根据hibernate配置属性创建方言类，此时hibernate.dialect参数不能为空
        /// </summary>
        /// <param name="properties">hibernate配置参数</param>
        /// <returns>方言类</returns>
        public static Dialect BuildDialect(IDictionary<string, string> properties)
        {
            string dialect;
            // A key that is present but holds null is treated as missing and raises
            // HibernateException.
            if (!properties.TryGetValue(NHibernate.Cfg.Environment.Dialect, out dialect)
                    || dialect == null)
            {
                log.WriteTraceLog(LogLevel.EXCEPTION, "hibernate.dialect\' must be set when no Connection available");
                throw new HibernateException("\'hibernate.dialect\' must be set when no Connection available");
            }

            return NHibernate.Dialect.Dialect.GetDialect(properties);
        }

        /// <summary>
        /// 解析方言类
        /// </summary>
        /// <param name="provider">数据源提供器</param>
        /// <returns>方言类</returns>
        private static Dialect DetermineDialect(IGTPDbProvider provider)
        {
            if (provider == null)
            {
                log.WriteTraceLog(LogLevel.EXCEPTION, "数据源提供器不能为空");
                throw new HibernateException("数据源提供器不能为空");
            }

            // May return null when every resolver returns null or fails with DbException;
            // BuildDialect passes that null on to its caller.
            return DIALECT_RESOLVERS.ResolveDialect(provider);
        }
    }
}
