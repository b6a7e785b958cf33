/*
 * Embedded web browser abstraction. It covers document access and completion events, setting
 * cookies, and navigation with optional POST data.
 */
using System.Net;
using System.Windows.Forms;
using Tallerel.Net;

namespace QuabeLio.Web
{
    public interface IWebBrowser
    {
        event WebBrowserDocumentCompletedEventHandler DocumentCompleted;

        IWebBrowserDocument CurrentDocument { get; }

        string DocumentText { get; set; }

        bool IsBrowsing { get; set; }

        HttpPostData PostData { get; set; }

        object ObjectForScripting { get; set; }

        bool SetCookie(Cookie cookie);

        void NavigateTo(string urlString);

        /// <summary>
        /// This overload sends the given POST data with the navigation.
        /// </summary>
        void NavigateTo(string urlString, HttpPostData postData);

        /// <summary>
        /// Both lookups follow the Try pattern and report success through the return value.
        /// </summary>
        bool TryGetFormValue(string formKey, out string value);

        bool TryGetPageElementValue(string elementId, out string value);
    }
}
