using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace System
{
    /// <summary>
    /// Type tests and public member lookups that also see the members interfaces inherit.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// Whether a value of type can be assigned to baseType (same type, subclass or implemented
        /// interface).
        /// </summary>
        public static bool IsA(this Type type, Type baseType)
        {
            return baseType.IsAssignableFrom(type);
        }

        public static bool IsA<T>(this Type type)
        {
            return type.IsA(typeof(T));
        }

        /// <summary>
        /// Public instance properties; for an interface also those of the interfaces it extends,
        /// which Type.GetProperties leaves out.
        /// </summary>
        public static IEnumerable<PropertyInfo> GetPublicProperties(this Type type)
        {
            return SelfAndInheritedInterfaces(type).SelectMany(t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance));
        }

        /// <summary>
        /// Public instance methods; for an interface also those of the interfaces it extends.
        /// </summary>
        public static IEnumerable<MethodInfo> GetPublicMethods(this Type type)
        {
            return SelfAndInheritedInterfaces(type).SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Instance));
        }

        private static IEnumerable<Type> SelfAndInheritedInterfaces(Type type)
        {
            return type.IsInterface ? new[] { type }.Concat(type.GetInterfaces()) : new[] { type };
        }
    }
}
