/*
 * Runs one navigation step in a browser that other steps share. Excecute subscribes to the
 * browser's DocumentCompleted and navigates to the URL, using a POST when post data was given. The
 * first completed document that is not about:blank ends the step. The handler then unsubscribes
 * and raises InteractionCompleted, carrying the result of GetBrowserInteractionResult. Subclasses
 * can override that method to judge the final URL; by default every step succeeds.
 */
using System;
using System.Windows.Forms;
using Tallerel.Net;

namespace QuabeLio.Web
{
    public class BrowserInteraction
    {
        public event EventHandler<BrowserInteractionCompletedEventArgs> InteractionCompleted;

        private readonly string url;
        private readonly HttpPostData postData;
        private readonly IWebBrowser browser;

        public BrowserInteraction(string url, IWebBrowser browser)
            : this(url, null, browser)
        {
        }

        public BrowserInteraction(string url, HttpPostData postData, IWebBrowser browser)
        {
            this.url = url;
            this.postData = postData;
            this.browser = browser;
        }

        public void Excecute()
        {
            browser.DocumentCompleted += browser_DocumentCompleted;

            if (postData == null)
            {
                browser.NavigateTo(url);
            }
            else
            {
                browser.NavigateTo(url, postData);
            }
        }

        protected virtual BrowserInteractionResult GetBrowserInteractionResult(Uri navigatedUrl)
        {
            return BrowserInteractionResult.Success;
        }

        private void browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Blank page loads are ignored, so they neither end the step nor detach the handler.
            if (e.Url.AbsoluteUri != "about:blank")
            {
                // Unsubscribing first means the event fires once for each call to Excecute.
                browser.DocumentCompleted -= browser_DocumentCompleted;

                var eh = InteractionCompleted;
                if (eh != null)
                {
                    eh(this, new BrowserInteractionCompletedEventArgs(GetBrowserInteractionResult(e.Url)));
                }
            }
        }
    }
}
