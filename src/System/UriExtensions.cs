namespace System
{
    /// <summary>
    /// Matching of browser locations against known server paths.
    /// </summary>
    public static class UriExtensions
    {
        /// <summary>
        /// Whether the path of the URI contains any of the given paths, ignoring case.
        /// </summary>
        public static bool Contains(this Uri uri, params string[] paths)
        {
            foreach (var path in paths)
            {
                if (uri.AbsolutePath.IndexOf(path, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }
    }
}
