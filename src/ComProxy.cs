/*
 * Entry point that wraps a raw COM object in a disposable ComProxy whose Proxy property tracks
 * every COM object reached through it. Disposing releases the tracked object graph and then forces
 * a garbage collection. An object that is already an interception proxy gives up one of its
 * counted references to the new wrapper.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Proxies;

namespace QuabeLio
{
    public class ComProxy
    {
        public static ComProxy<T> For<T>(object comObject) where T : class
        {
            if (comObject == null)
            {
                throw new ArgumentNullException("comObject");
            }

            ComInterceptionProxy comProxy;
            // If the object is already an interception proxy, one of its counted references moves
            // to the new wrapper, which becomes the root of its own tree.
            if (MarshalExt.TryGetProxy(comObject, out comProxy))
            {
                if (comProxy.GetInternalRefCount() == 0)
                {
                    // A node with no remaining counted reference cannot give one away.
                    throw new InvalidOperationException("Cannot proxy a ComObject you do not reference");
                }
                comProxy.DecrementInternalRefCount();
                return new ComProxy<T>(comProxy.GetProxiedObject());
            }
            if (!Marshal.IsComObject(comObject))
            {
                throw new ArgumentException("comObject", "The supplied object is not a COMObject");
            }
            return new ComProxy<T>(comObject);
        }
    }

    public sealed class ComProxy<T> : IDisposable where T : class
    {
        private readonly ComInterceptionProxy proxy;
        private object rawComObject;
        private readonly bool isNull;

        /// <summary>
        /// Null when the object does not implement T; otherwise a transparent proxy typed as T.
        /// </summary>
        public T Proxy
        {
            get
            {
                if (IsNull)
                {
                    return null;
                }
                return (T)proxy.GetTransparentProxy();
            }
        }

        public bool IsNull { get { return isNull; } }

        internal ComProxy(object comObject)
        {
            var typedObject = comObject as T;
            if (typedObject == null)
            {
                // An object that is not a T is kept only so that Dispose can release it once, and
                // IsNull becomes true.
                rawComObject = comObject;
            }
            else
            {
                proxy = new ComInterceptionProxy(typedObject, typeof(T));
            }

            isNull = proxy == null;
        }

        public void Dispose()
        {
            // A raw object is released exactly once. A proxy releases its whole tree, and
            // repeating that does nothing because Release clears the tree.
            if (rawComObject != null)
            {
                Marshal.ReleaseComObject(rawComObject);
                rawComObject = null;
            }
            else if (proxy != null)
            {
                proxy.Release();
            }

            // Runs after the release so that wrappers no longer referenced are collected and
            // finalized right away.
            MarshalExt.GcCollectAndFinalize();
            GC.SuppressFinalize(this);
        }
    }
}
