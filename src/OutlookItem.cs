/*
 * Wraps a non-null object and forwards property reads, writes and method calls to it through
 * extension methods on object. On disposal, under the shared OutlookContext.MarshalSyncRoot lock,
 * a COM-backed object is released with Marshal.ReleaseComObject, the remaining count goes to the
 * ReferenceCountAfterRelease hook, and MarshalExt.GcCollectAndFinalize is called; Item is set to
 * null in either case.
 */
using System;
using System.Runtime.InteropServices;
using Tallerel;

namespace QuabeLio
{
    public class OutlookItem : DisposableObject
    {
        public OutlookItem(object item)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            Item = item;
        }

        public object Item { get; protected set; }

        protected virtual void SetProperty(string name, object value)
        {
            Item.SetProperty(name, value);
        }

        protected virtual T GetProperty<T>(string name)
        {
            return Item.GetProperty<T>(name);
        }
        
        protected virtual object InvokeMethod(string name, params object[] arguments)
        {
            return Item.InvokeMethod(name, arguments);
        }

        protected override void ReleaseManagedResources()
        {
            base.ReleaseManagedResources();
        }

        protected override void ReleaseUnmanagedResources()
        {
            // Holding the shared lock serializes this release with any other code that locks the
            // same root.
            lock (OutlookContext.MarshalSyncRoot)
            {
                if (Item != null && Item.IsComObject())
                {
                    var referenceCount = Marshal.ReleaseComObject(Item);
                    ReferenceCountAfterRelease(referenceCount);

                    Item = null;

                    MarshalExt.GcCollectAndFinalize();
                }

                Item = null;
            }

            base.ReleaseUnmanagedResources();
        }

        protected virtual void ReferenceCountAfterRelease(int referenceCount)
        {
        }
    }
}
