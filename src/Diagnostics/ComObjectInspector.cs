/*
 * Snapshots an object's public properties into a name-to-value map for diagnostics, reading them
 * through the static type T.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Tallerel;

namespace QuabeLio.Diagnostics
{
    public class ComObjectInspector
    {
        public static Dictionary<string, object> Inspect<T>(object obj)
        {
            // Casts to T first, which throws InvalidCastException when obj is not a T.
            return Inspect((T) obj);
        }

        public static Dictionary<string, object> Inspect<T>(T obj)
        {
            var properties = new Dictionary<string, object>();
            foreach (PropertyInfo property in typeof(T).GetPublicProperties())
            {
                try
                {
                    properties[property.Name] = property.GetValue(obj, BindingFlags.Instance | BindingFlags.Public, null, null, null);
                }
                catch (System.Exception ex)
                {
                    var inner = ex;
                    // A getter's own exception arrives wrapped in TargetInvocationException, so
                    // the inner exception is stored as that property's value, and the loop goes on
                    // to the next property.
                    if (ex is TargetInvocationException)
                        inner = ex.InnerException;
                     
                    properties[property.Name] = inner;
                }
            }

            return properties;
        }
    }


}
