namespace QuabeLio.UI
{
    /// <summary>
    /// The embedded browser of the booking pages.
    /// </summary>
    public class WebViewer
    {
        private static string[] s_customUserAgentTokens = new string[0];

        /// <summary>
        /// Tokens the browser adds to its User-Agent, so the booking site knows the add-in.
        /// </summary>
        public static void SetCustomUserAgentTokens(string[] tokens)
        {
            s_customUserAgentTokens = tokens ?? new string[0];
        }
    }
}
