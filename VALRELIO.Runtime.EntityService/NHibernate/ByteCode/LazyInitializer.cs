/*
 * Lazy initializer for NHibernate proxies built with LinFu dynamic proxies. Intercept lets the
 * NHibernate base class decide how to handle each proxied call; when the base asks for the real
 * object, the same method is called on the implementation by reflection. Initialize does not load
 * through the session: with a session, it has the persister create an instance for the identifier.
 */
using System;
using NHibernate.Proxy.Poco;
using NHibernate.Engine;
using NHibernate.Type;
using LinFu.DynamicProxy;
using System.Reflection;
using NHibernate.Persister.Entity;
using NHibernate.Proxy;

namespace VALRELIO.Runtime.EntityService.NHibernate.ByteCode
{
    class LazyInitializer : BasicLazyInitializer, IInterceptor
    {
        public LazyInitializer(string entityName, System.Type persistentClass, object id, MethodInfo getIdentifierMethod, MethodInfo setIdentifierMethod, IAbstractComponentType componentIdType, ISessionImplementor session)
            : base(entityName, persistentClass, id, getIdentifierMethod, setIdentifierMethod, componentIdType, session, false)
        {
        }

        public override void Initialize()
        {
            // Without a session, the base initializer decides what happens.
            ISessionImplementor session = base.Session;
            if (session != null)
            {
                IEntityPersister persister = session.Factory.GetEntityPersister(base.EntityName);
                // The persister creates an instance for the identifier instead of loading it
                // through the session, and that instance becomes the proxy's implementation.
                object implementation = persister.Instantiate(base.Identifier);
                this.SetImplementation(implementation);
            }
            else
            {
                base.Initialize();
            }
        }

        [NonSerialized]
        private static readonly MethodInfo exceptionInternalPreserveStackTrace =
            typeof(Exception).GetMethod(
               "InternalPreserveStackTrace",
               BindingFlags.NonPublic | BindingFlags.Instance);

        #region 实现接口
        public object Intercept(InvocationInfo info)
        {
            object result = null;
            try
            {
                // base.Invoke returns a result directly for calls it handles itself. It returns
                // the InvokeImplementation marker when the call must go to the real object.
                result = base.Invoke(info.TargetMethod, info.Arguments, info.Target);

                //实施实现
                if (result == AbstractLazyInitializer.InvokeImplementation)
                {
                    result = info.TargetMethod.Invoke(GetImplementation(), info.Arguments);
                }
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                // Calling Exception.InternalPreserveStackTrace before rethrowing keeps the inner
                // exception's original stack trace, so callers see the exception from the entity
                // method rather than the reflection wrapper.
                exceptionInternalPreserveStackTrace.Invoke(e.InnerException, new object[] { });
                throw e.InnerException;
            }

            return result;

        }
        #endregion
    }
}
