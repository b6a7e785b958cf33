using System;

namespace QuabeLio.Contexts
{
    /// <summary>
    /// A store of values by key, shared by the code working in one context; disposing it disposes
    /// the values it holds.
    /// </summary>
    public interface IOutlookContextBase : IDisposable
    {
        /// <summary>
        /// Reading an absent key throws KeyNotFoundException.
        /// </summary>
        object this[string key] { get; set; }

        T Get<T>(string key);

        bool TryGet<T>(string key, out T value);

        bool Contains(string key);
    }
}
