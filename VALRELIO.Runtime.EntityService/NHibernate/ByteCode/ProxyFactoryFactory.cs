/*
 * Plugs a LinFu-based proxy factory into NHibernate. ProxyFactoryFactory is the entry point
 * NHibernate configures: it builds GDOProxyFactory instances, supplies a validator and reports
 * every entity class as instrumented. Each GetProxy call pairs a new LazyInitializer with a new
 * proxy object, so every call on that proxy is routed through its own initializer.
 */
using System;
using NHibernate.Bytecode;
using NHibernate.Proxy.Poco;
using LinFu.DynamicProxy;
using NHibernate.Proxy;
using NHibernate;
using NHibernate.Engine;
using NHibernate.Persister.Entity;
using NHibernate.Id;
using NHibernate.Type;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.EntityService.NHibernate.ByteCode
{
    /// <summary>
    /// GDO的默认代理工厂
    /// </summary>
    class GDOProxyFactory : AbstractProxyFactory
    {
        private static readonly IInternalLogger _logger = LoggerProvider.LoggerFor(typeof(ProxyFactory));
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<GDOProxyFactory>();
        private readonly ProxyFactory _factory;

        public GDOProxyFactory():base()
        {
            // One LinFu ProxyFactory is created per GDOProxyFactory and reused for every proxy it
            // builds.
            _factory = new ProxyFactory();
        }
        /// <summary>
        /// 返回实体代理
        /// </summary>
        /// <param name="id"></param>
        /// <param name="session"></param>
        /// <returns></returns>
        public override INHibernateProxy GetProxy(object id, ISessionImplementor session)
        {
            try
            {
                LazyInitializer initializer = new LazyInitializer(
                        EntityName, PersistentClass, id, GetIdentifierMethod,
                        SetIdentifierMethod, ComponentIdType, session
                );
                // Class proxies derive from PersistentClass. Otherwise the first configured
                // interface is the proxy's base type, so Interfaces must be non-empty in that
                // case.
                object proxy = IsClassProxy ? _factory.CreateProxy(PersistentClass, initializer, Interfaces) : _factory.CreateProxy(Interfaces[0], initializer, Interfaces);
                return (INHibernateProxy)proxy;
            }
            catch (Exception ex)
            {
                // Any failure while building is logged and rethrown as HibernateException, with
                // the original exception kept as the inner exception.
                logger.WriteTraceLog(LogLevel.EXCEPTION, "建实体代理失败" + ex.Message);
                throw new HibernateException("创建实体代理失败", ex);
            }
        }
    }

    /// <summary>
    /// GDO的代理工厂工厂实现类.
    /// </summary>
    public class ProxyFactoryFactory : IProxyFactoryFactory
    {
        #region 实现接口
        public IProxyFactory BuildProxyFactory()
        {
            return new GDOProxyFactory();
        }
        #endregion
        public IProxyValidator ProxyValidator
        {
            // A new validator is returned on every read, so its error list is never shared between
            // callers.
            get { return new EntityTypeValidator(); }
        }

        public bool IsInstrumented(Type entityClass)
        {
            //所有类型都作代理
            return true;
        }

        public bool IsProxy(object entity)
        {
            // Only objects implementing INHibernateProxy, such as those produced by GetProxy,
            // count as proxies.
            return entity is INHibernateProxy;
        }
    }
}
