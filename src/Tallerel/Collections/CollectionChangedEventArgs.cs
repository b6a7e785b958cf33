using System;

namespace Tallerel.Collections
{
    /// <summary>
    /// Raised by <see cref="UpdateCollection{T}"/> when its set of items has changed.
    /// </summary>
    public class CollectionChangedEventArgs<T> : EventArgs
    {
    }
}
