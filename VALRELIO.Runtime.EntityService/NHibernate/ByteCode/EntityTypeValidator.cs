using System;
using System.Collections.Generic;
using System.Reflection;
using NHibernate.Proxy;

namespace VALRELIO.Runtime.EntityService.NHibernate.ByteCode
{
    /// <summary>
    /// Checks proxy candidates for a public no-argument constructor. Every method is treated as
    /// proxyable.
    /// </summary>
    class EntityTypeValidator : IProxyValidator
    {
        private List<string> errors;
        public EntityTypeValidator()
        {
            errors = new List<string>();
        }
        /// <summary>
        /// The returned list is the instance field itself and is cleared on the next call. Copy it
        /// before validating another type. Null means the type passed.
        /// </summary>
        public ICollection<string> ValidateType(Type type)
        {
            errors.Clear();
            // Interfaces skip the constructor check.
            if (type.IsInterface) return null;
            //从NHibernate中摘出，验证可见性。
            CheckHasVisibleDefaultConstructor(type);

            return errors.Count > 0 ? errors : null;
        }

        /// <summary>
        /// Checks that the given type has a visible (public) no-argument constructor
        /// </summary>
        /// <param name="type">Type to be checked</param>
        private void CheckHasVisibleDefaultConstructor(Type type)
        {
            if (!HasVisibleDefaultConstructor(type))
            {
                EnlistError(type, "type should have a visible (public) no-argument constructor");
            }

        }
        protected void EnlistError(Type type, string text)
        {
            errors.Add(string.Format("{0}: {1}", type, text));
        }

        /// <summary>
        /// Checks that given type has a visible (public) constructor
        /// </summary>
        /// <param name="type">Type to be checked</param>
        /// <returns>True if type has a visible (public) default constructor</returns>
        private bool HasVisibleDefaultConstructor(Type type)
        {
            // Only public instance constructors count. Protected or internal no-argument
            // constructors fail the check.
            ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
            return (constructor != null);
        }

        #region IProxyValidator 成员


        public bool IsProxeable(MethodInfo method)
        {
            return true; //方法可被代理.
        }

        #endregion
    }
}
