/*
 * Turns a BrowserInteractionResult into two flags. Any result other than Success or LoginRequired
 * leaves both flags false, and BrowserScenario treats that as failure.
 */
using System;

namespace QuabeLio.Web
{
    public class BrowserInteractionCompletedEventArgs : EventArgs
    {
        public BrowserInteractionCompletedEventArgs(BrowserInteractionResult result)
        {
            WasSuccessful = (result == BrowserInteractionResult.Success);
            LoginRequired = (result == BrowserInteractionResult.LoginRequired);
        }

        public bool WasSuccessful { get; private set; }

        public bool LoginRequired { get; private set; }
    }
}
