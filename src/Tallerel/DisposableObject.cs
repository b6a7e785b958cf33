using System;

namespace Tallerel
{
    /// <summary>
    /// Base for classes that hold resources: Dispose releases the managed resources, then the
    /// unmanaged ones, once; the finalizer of an undisposed object releases the unmanaged ones
    /// only. Subclasses override the Release methods and call the base version.
    /// </summary>
    public abstract class DisposableObject : IDisposable
    {
        ~DisposableObject()
        {
            Dispose(false);
        }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void ReleaseManagedResources()
        {
        }

        protected virtual void ReleaseUnmanagedResources()
        {
        }

        private void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            if (disposing)
                ReleaseManagedResources();
            ReleaseUnmanagedResources();

            IsDisposed = true;
        }
    }
}
