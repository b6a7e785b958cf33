/*
 * Reads the reference count of COM runtime callable wrappers and recognises remoting proxies that
 * wrap them. GetReferenceCount adds one wrapper reference and then releases it, taking the count
 * that the release reports. Objects behind a ComInterceptionProxy are released through the proxy
 * instead. TryGetProxy underlies both the proxy checks and the disposed-proxy test.
 */
using System;
using System.Runtime.InteropServices;

namespace QuabeLio
{
    public static class MarshalExt
    {
        public static readonly Type ComObjectType = Type.GetType("System.__ComObject, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");

        /// <summary>
        /// The extra reference and the release cancel out, so the number returned is the count the
        /// wrapper had before the call. The result is -1 when the extra reference could not be
        /// taken, for example for an object that is not a COM wrapper.
        /// </summary>
        public static int GetReferenceCount(object comObject)
        {
            ComInterceptionProxy proxy;
            if (TryGetProxy(comObject, out proxy) && proxy.GetProxiedObject() == null)
            {
                throw new ObjectDisposedException("comObject", "Proxy object has already been disposed");
            }
            if (AddRcwRefInternal(comObject))
            {
                if (proxy == null)
                    return Marshal.ReleaseComObject(comObject);

                return proxy.InternalReleaseComObject();
            }
            return -1;
        }

        public static void GcCollectAndFinalize()
        {
            // The second collection reclaims objects that became unreachable only after the
            // finalizers from the first pass had run.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        public static bool IsComObject(this object obj)
        {
            if (Marshal.IsComObject(obj))
                return true;

            return IsComObjectProxy(obj);
        }

        internal static bool IsComObjectProxy(object obj)
        {
            ComInterceptionProxy proxy;
            return TryGetProxy(obj, out proxy);
        }

        internal static bool TryGetProxy(object obj, out ComInterceptionProxy proxy)
        {
            proxy = null;
            if (System.Runtime.Remoting.RemotingServices.IsTransparentProxy(obj))
            {
                var realProxy = System.Runtime.Remoting.RemotingServices.GetRealProxy(obj);
                proxy = realProxy as ComInterceptionProxy;
            }
            return proxy != null;
        }

        /// <summary>
        /// Calling GetObjectForIUnknown on a pointer that already has a wrapper returns that
        /// wrapper and raises its count by one. The finally block releases the COM pointer from
        /// GetIUnknownForObject, so only the wrapper count changes.
        /// </summary>
        private static bool AddRcwRefInternal(object comObject)
        {
            IntPtr pUnk = IntPtr.Zero;
            try
            {
                pUnk = Marshal.GetIUnknownForObject(comObject);
                Marshal.GetObjectForIUnknown(pUnk);
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (pUnk != IntPtr.Zero) Marshal.Release(pUnk);
            }
        }
    }
}
