/*
 * Disposable wrapper that releases a COM object when disposed, either once or fully depending on
 * the release mode. A value that is not a T is still kept as a raw object and released, while
 * IsNull reports true. In Final mode a non-zero remaining count is logged with the calling
 * method's name. Every release is followed by a forced garbage collection.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Tallerel;

namespace QuabeLio
{
    public class DisposableComObject<T> : IDisposable where T : class
    {
        /// <summary>
        /// Holds whatever was passed in, so an object that is not a T is still released.
        /// </summary>
        private object rawObject;
        private readonly ComObjectReleaseMode releaseMode;

        /// <summary>
        /// Defaults to Single, which makes one ReleaseComObject call.
        /// </summary>
        public DisposableComObject(object obj)
            : this(obj as T, ComObjectReleaseMode.Single)
        {
            // Set after the chained constructor, because obj as T is null for objects that are not
            // a T.
            rawObject = obj;
        }

        public DisposableComObject(object obj, ComObjectReleaseMode releaseMode)
            : this(obj as T, releaseMode)
        {
            rawObject = obj;
        }

        public DisposableComObject(T item)
            : this(item, ComObjectReleaseMode.Single)
        {
            COMObject = item;
            if (item != null)
                rawObject = item;
        }

        public DisposableComObject(T item, ComObjectReleaseMode releaseMode)
        {
            COMObject = item;
            if (item != null)
                rawObject = item;
            this.releaseMode = releaseMode;
        }

        public bool IsNull { get { return COMObject == null; } }

        public T COMObject { get; private set; }

        /// <summary>
        /// NoInlining keeps Dispose in its own stack frame, so frame 1 below is the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            if (COMObject != null)
            {
                var result = releaseMode == ComObjectReleaseMode.Single ? Marshal.ReleaseComObject(COMObject) : Marshal.FinalReleaseComObject(COMObject);
                // Only Final mode logs a non-zero result; in Single mode a remaining count is
                // expected.
                if (result != 0 && releaseMode == ComObjectReleaseMode.Final)
                {
                    var invokingFrame = new StackTrace().GetFrame(1);
                    Log.Error(UncategorizedLogEvents.Uncategorized_902, "Could not release COMObject.", new
                    {
                        comObjectType = typeof(T).Name,
                        resultCode = result,
                        foundIn = invokingFrame.GetMethod().Name,
                        foundInClass = invokingFrame.GetMethod().DeclaringType,
                    });
                }
                // Both fields are cleared, so a second Dispose does nothing.
                COMObject = null;
                rawObject = null;
                MarshalExt.GcCollectAndFinalize();
            }
            else if (rawObject != null)
            {
                // Releases the raw object with the same mode rules as the T case above.
                var result = releaseMode == ComObjectReleaseMode.Single ? Marshal.ReleaseComObject(rawObject) : Marshal.FinalReleaseComObject(rawObject);
                if (result != 0 && releaseMode == ComObjectReleaseMode.Final)
                {
                    var invokingFrame = new StackTrace().GetFrame(1);
                    Log.Error(UncategorizedLogEvents.Uncategorized_903, "Could not release COMObject.", new
                    {
                        resultCode = result,
                        foundIn = invokingFrame.GetMethod().Name,
                        foundInClass = invokingFrame.GetMethod().DeclaringType,
                    });
                }

                rawObject = null;
                MarshalExt.GcCollectAndFinalize();
            }
        }
    }
}
