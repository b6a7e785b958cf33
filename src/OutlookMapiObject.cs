/*
 * Reuses OutlookItem's wrapping and release, adding only an info log entry whenever
 * Marshal.ReleaseComObject leaves a nonzero reference count.
 */
namespace QuabeLio
{
    using Tallerel;

    public class OutlookMapiObject : OutlookItem
    {
        public OutlookMapiObject(object mapiObject) : base(mapiObject)
        {
        }

        protected override void ReferenceCountAfterRelease(int referenceCount)
        {
            if (referenceCount != 0)
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_276, string.Format("Reference count was {0} after release", referenceCount));
            }
        }
    }
}
