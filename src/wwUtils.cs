/*
 * Late-bound access to COM objects by member name, as IEAutomation drives the browser: each call
 * goes through Type.InvokeMember with the name matched without regard to case.
 */
using System;
using System.Reflection;

namespace Westwind.Tools
{
    /// <summary>
    /// Utility methods for late-bound COM access.
    /// </summary>
    public class wwUtils
    {
        /// <summary>
        /// Reads a property of a COM object by name.
        /// </summary>
        public static object GetPropertyCom(object obj, string property)
        {
            return obj.GetType().InvokeMember(property, BindingFlags.GetProperty | BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance, null, obj, null);
        }

        /// <summary>
        /// Sets a property of a COM object by name.
        /// </summary>
        public static void SetPropertyCom(object obj, string property, object value)
        {
            obj.GetType().InvokeMember(property, BindingFlags.SetProperty | BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance, null, obj, new object[] { value });
        }

        /// <summary>
        /// Calls a method of a COM object by name.
        /// </summary>
        public static object CallMethodCom(object obj, string method, params object[] args)
        {
            return obj.GetType().InvokeMember(method, BindingFlags.InvokeMethod | BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance, null, obj, args);
        }
    }
}
