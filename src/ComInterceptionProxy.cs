/*
 * Remoting proxy that wraps a COM object and tracks every COM object reached through it, so that a
 * whole object graph can be released in one step. Any COM object returned from a call is wrapped
 * in a child proxy and handed back as a transparent proxy. All proxies form a tree under a root,
 * and a repeated result reuses the existing node and raises its reference count. Release walks the
 * tree children-first and releases each runtime callable wrapper as many times as it was handed
 * out, minus calls to ReleaseSelf. A call to FinalReleaseSelf sets that count to zero. CanCastTo
 * answers casts on generically typed proxies by querying the real object, and caches the answers.
 */
using System;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Collections.Generic;
using Tallerel.Proxies;
using Tallerel;

namespace QuabeLio
{
    internal class ComInterceptionProxy : InterceptionProxy, IRemotingTypeInfo
    {
        private readonly Type typeToProxy;
        /// <summary>
        /// Top of the tree; it is used to search every existing proxy, not only this node's
        /// children.
        /// </summary>
        private readonly ComInterceptionProxy rootProxy;
        /// <summary>
        /// Set to null by Release, which makes any later Release of this node a no-op.
        /// </summary>
        private object realComObject;
        /// <summary>
        /// Number of times this object has been handed out through the proxy tree; it starts at 1.
        /// </summary>
        private int internalRefCount;
        /// <summary>
        /// Counts calls to ReleaseSelf made through the proxy; Release subtracts them so those
        /// references are not released a second time.
        /// </summary>
        private int explicitReleaseCount;
        private int explicitFinalReleaseCount;

        public ComInterceptionProxy(object obj, Type typeToProxy)
            : this(obj, typeToProxy, null)
        {
        }

        private readonly List<ComInterceptionProxy> children = new List<ComInterceptionProxy>();
        /// <summary>
        /// Interfaces confirmed for the real object; used by CanCastTo and for typing InvokeMember
        /// results.
        /// </summary>
        private readonly HashSet<Type> knownSupportedInterfaces = new HashSet<Type>();
        private ComInterceptionProxy(object obj, Type typeToProxy, ComInterceptionProxy rootProxy)
            : base(typeToProxy, obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            // A null rootProxy makes this instance the root of a new tree.
            this.rootProxy = rootProxy ?? this;
            realComObject = obj;
            this.typeToProxy = typeToProxy;
            // The generic COM object type says nothing about supported interfaces, so it is not
            // recorded.
            if (typeToProxy != MarshalExt.ComObjectType)
            {
                knownSupportedInterfaces.Add(typeToProxy);
            }
            internalRefCount = 1;
        }

        public override IntPtr SupportsInterface(ref Guid iid)
        {
            // GetIUnknownForObject adds a reference, so the finally block releases it whether or
            // not QueryInterface succeeds.
            var unknown = GetCOMIUnknown(false);
            try
            {
                IntPtr result;
                if (Marshal.QueryInterface(unknown, ref iid, out result) == 0)
                {
                    // On success the pointer from QueryInterface is returned with its reference,
                    // and the caller must release it.
                    return result;
                }
            }
            finally
            {
                Marshal.Release(unknown);
            }
            return IntPtr.Zero;
        }

        public override IntPtr GetCOMIUnknown(bool fIsMarshalled)
        {
            return Marshal.GetIUnknownForObject(realComObject);
        }
        public override ObjRef CreateObjRef(Type requestedType)
        {
            return base.CreateObjRef(requestedType);
        }
        /// <summary>
        /// Ignores the given pointer; the wrapped object is fixed at construction.
        /// </summary>
        public override void SetCOMIUnknown(IntPtr i)
        {
        }

        public bool CanCastTo(Type fromType, Object o)
        {
            // Casts to object or to the generic COM object type always succeed.
            if (fromType == MarshalExt.ComObjectType || fromType == typeof(object))
            {
                return true;
            }

            if (typeToProxy != MarshalExt.ComObjectType)
            {
                // A proxy created for a specific type answers only from that type through IsA,
                // without asking the COM object.
                return typeToProxy.IsA(fromType);
            }

            if (knownSupportedInterfaces.Contains(fromType))
            {
                return true;
            }

            var iUnknown = IntPtr.Zero;
            try
            {
                // Throws when the interface is not supported; the catch turns that into false.
                // Only a successful cast is cached.
                iUnknown = Marshal.GetComInterfaceForObject(realComObject, fromType);
                var result = iUnknown != IntPtr.Zero;
                if (result)
                {
                    knownSupportedInterfaces.Add(fromType);
                }
                return result;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (iUnknown != IntPtr.Zero)
                {
                    Marshal.Release(iUnknown);
                }
            }
        }

        /// <summary>
        /// The setter ignores assignments; the name always comes from the proxied type.
        /// </summary>
        public string TypeName { get { return typeToProxy.Name; } set { } }

        internal void Release()
        {
            // Children are released first, and the list is cleared, so a second Release finds
            // nothing left to do.
            foreach (var child in children)
            {
                child.Release();
            }
            children.Clear();

            if (realComObject != null)
            {
                // Example: handed out 3 times with 1 ReleaseSelf call gives 2 ReleaseComObject
                // calls; any FinalReleaseSelf call gives 0.
                var timesToRelease = internalRefCount;
                if (explicitFinalReleaseCount > 0)
                {
                    timesToRelease = 0;
                }
                else
                {
                    timesToRelease -= explicitReleaseCount;
                }

                while (timesToRelease > 0)
                {
                    Marshal.ReleaseComObject(realComObject);
                    timesToRelease--;
                }

                realComObject = null;
            }
        }

        internal object GetProxiedObject()
        {
            return realComObject;
        }

        protected override void OnMethodCall(IMethodCallMessage callMsg)
        {
            // Methods are matched by name only, so any method called ReleaseSelf or
            // FinalReleaseSelf is counted.
            if (callMsg.MethodName == "ReleaseSelf")
            {
                explicitReleaseCount++;
            }
            else if (callMsg.MethodName == "FinalReleaseSelf")
            {
                explicitFinalReleaseCount++;
            }
        }

        protected override IMethodReturnMessage OnMethodReturn(IMethodCallMessage call, IMethodReturnMessage retMsg)
        {
            var returnValue = retMsg.ReturnValue;
            if (returnValue != null && Marshal.IsComObject(returnValue))
            {
                // The declared return type of the method is used unless InvokeMember gives a more
                // specific one below.
                var returnType = ((MethodInfo)retMsg.MethodBase).ReturnType;
                if (call.MethodName == "InvokeMember")
                {
                    // Args[0] is the member name and Args[1] the binding flags, following the
                    // order of Type.InvokeMember's parameters.
                    var memberName = call.Args[0] as string;
                    var flags = (BindingFlags)call.Args[1];
                    var invokeType = DetermineReturnType(memberName, flags); // Hack: Supporting InvokeMember interface. 

                    if (invokeType != null)
                    {
                        returnType = invokeType;
                    }
                }

                // Only the return value is swapped for a transparent proxy; out arguments are
                // passed on unchanged.
                return new ReturnMessage(Proxy(returnValue, returnType).GetTransparentProxy(), retMsg.OutArgs, retMsg.OutArgCount, retMsg.LogicalCallContext, call);
            }

            return retMsg;
        }

        private Type DetermineReturnType(string memberName, BindingFlags flags)
        {
            // The first known interface with a matching member wins, in the set's enumeration
            // order.
            foreach (var supportedInterface in knownSupportedInterfaces)
            {
                var result = DetermineReturnType(memberName, flags, supportedInterface);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        private Type DetermineReturnType(string memberName, BindingFlags flags, Type searchedType)
        {
            Type result = null;
            // GetProperty is checked before InvokeMethod. Matching is by name only, so with
            // overloads the first one found decides the type.
            if (flags.HasFlag(BindingFlags.GetProperty))
            {
                var pr = searchedType.GetPublicProperties().FirstOrDefault(p => p.Name == memberName); // Ignore parameters.. Shouldnt matter (getter) 
                if (pr != null)
                {
                    result = pr.PropertyType;
                }
            }
            else if (flags.HasFlag(BindingFlags.InvokeMethod))
            {
                var md = searchedType.GetPublicMethods().FirstOrDefault(m => m.Name == memberName); // Ignore parameters...
                if (md != null)
                {
                    result = md.ReturnType;
                }
            }

            return result;
        }

        private void IncrementInternalRefCount()
        {
            internalRefCount++;
        }

        internal void DecrementInternalRefCount()
        {
            internalRefCount--;
        }

        internal int GetInternalRefCount()
        {
            return internalRefCount;
        }

        private ComInterceptionProxy Proxy(object returnValue, Type returnType)
        {
            // The same COM object returned again reuses its node anywhere in the tree and counts
            // one more hand-out.
            var newProxy = FindExistingProxyFor(returnValue);
            if (newProxy != null)
            {
                newProxy.IncrementInternalRefCount();
            }
            else
            {
                // A plain object return type becomes the generic COM object type, which CanCastTo
                // then answers by querying the object.
                var proxiedReturnType = returnType != typeof(object) ? returnType : MarshalExt.ComObjectType;
                newProxy = new ComInterceptionProxy(returnValue, proxiedReturnType, rootProxy);
                // The new node is attached under the proxy whose call returned it, so it is
                // released together with that subtree.
                children.Add(newProxy);
            }
            return newProxy;
        }

        private ComInterceptionProxy FindExistingProxyFor(object obj)
        {
            return RecursiveFindExistingProxy(rootProxy, obj);
        }

        private static ComInterceptionProxy RecursiveFindExistingProxy(ComInterceptionProxy proxy, object obj)
        {
            // Reference equality on the wrapper object, searched depth-first.
            if (proxy.realComObject == obj)
            {
                return proxy;
            }

            foreach (var childProxy in proxy.children)
            {
                var item = RecursiveFindExistingProxy(childProxy, obj);
                if (item != null)
                {
                    return item;
                }
            }
            return null;
        }

        internal int InternalReleaseComObject() // USE ONLY FOR INTERNAL RELEASING!
        {
            // Returns the count that Marshal.ReleaseComObject reports as remaining.
            return Marshal.ReleaseComObject(realComObject);
        }
    }
}
