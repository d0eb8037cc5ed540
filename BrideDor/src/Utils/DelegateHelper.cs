/*
 * Creates typed delegates for methods found on a type by name; an unknown name ends in an
 * exception rather than a null result.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace BrideDor.Utils
{
    public static class DelegateHelper
    {
        private const BindingFlags DefaultLookup = BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;

        public static T CreateDelegate<T>( Type target, String method,
            BindingFlags bindingAttr = DefaultLookup
        ) where T : Delegate
        {
            // Only non-default flags take the explicit GetMethod path, which reports a miss as
            // MissingMethodException.
            if (bindingAttr != DefaultLookup)
            {
                var symbol = target.GetMethod(method, bindingAttr);
                if (symbol == null)
                {
                    throw new MissingMethodException(target.FullName, method);
                }
                return CreateDelegate<T>(symbol);
            }

            // This Delegate.CreateDelegate overload looks up a static method by name and throws if
            // none fits T.
            return (T)Delegate.CreateDelegate(typeof(T), target, method);
        }

        #region Inner members

        private static T CreateDelegate<T>(MethodInfo method) where T : Delegate
        {
            return (T)Delegate.CreateDelegate(typeof(T), method);
        }

        #endregion
    }
}
