/*
 * Wraps the current page URL that is passed to IsScenarioCompleted.
 */
using System;

namespace QuabeLio.Web
{
    public class ScenarioContext
    {
        public ScenarioContext(Uri url)
        {
            this.CurrentUrl = url;
        }

        public Uri CurrentUrl { get; private set; }
    }
}
