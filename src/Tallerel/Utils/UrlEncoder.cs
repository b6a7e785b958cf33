using System;

namespace Tallerel.Utils
{
    /// <summary>
    /// Encodes text for use inside a URL.
    /// </summary>
    public static class UrlEncoder
    {
        /// <summary>
        /// Percent-encodes every character but letters, digits and "-._~" (spaces become %20, not
        /// '+'), so the value survives as one path segment or query value.
        /// </summary>
        public static string PathEncode(string value)
        {
            return Uri.EscapeDataString(value);
        }
    }
}
