/*
 * Extension methods that let reflection checks be written as method calls, such as type.IsClass(),
 * on the ordinary Type API; each one only returns the same-named property of the given Type.
 */
using System;

namespace TinyIoC
{
    /// <summary>
    /// Internal, so these helpers are visible only inside this assembly.
    /// </summary>
    internal static class ReverseTypeExtender
    {
        public static Boolean IsClass(this Type type)
        {
            return type.IsClass;
        }

        public static Boolean IsAbstract(this Type type)
        {
            return type.IsAbstract;
        }

        public static Boolean IsInterface(this Type type)
        {
            return type.IsInterface;
        }

        public static Boolean IsPrimitive(this Type type)
        {
            return type.IsPrimitive;
        }

        public static Boolean IsValueType(this Type type)
        {
            return type.IsValueType;
        }

        public static Boolean IsGenericType(this Type type)
        {
            return type.IsGenericType;
        }

        public static Boolean IsGenericParameter(this Type type)
        {
            return type.IsGenericParameter;
        }

        public static Boolean IsGenericTypeDefinition(this Type type)
        {
            return type.IsGenericTypeDefinition;
        }

        /// <summary>
        /// Returns null for types without a base, such as object and interfaces, as Type.BaseType
        /// does.
        /// </summary>
        public static Type BaseType(this Type type)
        {
            return type.BaseType;
        }

        public static System.Reflection.Assembly Assembly(this Type type)
        {
            return type.Assembly;
        }
    }
}
