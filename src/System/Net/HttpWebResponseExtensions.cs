namespace System.Net
{
    /// <summary>
    /// Extension helpers placed in the System.Net namespace, so any file that imports System.Net
    /// can call them on HttpWebResponse.
    /// </summary>
    public static class HttpWebResponseExtensions
    {
        /// <summary>
        /// True when the server answered 401 Unauthorized; a null response (no answer) is not
        /// unauthorized.
        /// </summary>
        public static bool IsUnauthorized(this HttpWebResponse response)
        {
            return response != null && response.StatusCode == HttpStatusCode.Unauthorized;
        }
    }
}
