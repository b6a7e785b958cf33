using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using QuabeLio.Web;
using Tallerel.Net;

namespace QuabeLio.UI
{
    /// <summary>
    /// The embedded browser of the booking pages: an IWebBrowser over the WinForms WebBrowser
    /// (Internet Explorer). Every top-level navigation carries the add-in's User-Agent, the body
    /// of the last POST (the add-in's own or a page's form) is kept as PostData, and new-window
    /// requests go to PopupHandler.
    /// </summary>
    public class WebViewer : UserControl, IWebBrowser
    {
        private const string FormContentType = "application/x-www-form-urlencoded";

        private static string[] s_customUserAgentTokens = new string[0];

        private readonly SinkWebBrowser _browser;
        private bool _isBrowsing = true;

        public WebViewer()
        {
            _browser = new SinkWebBrowser(this) { Dock = DockStyle.Fill };
            _browser.DocumentCompleted += Browser_DocumentCompleted;
            Controls.Add(_browser);
        }

        public event WebBrowserDocumentCompletedEventHandler DocumentCompleted;

        /// <summary>
        /// Tokens the browser adds to its User-Agent, so the booking site knows the add-in.
        /// </summary>
        public static void SetCustomUserAgentTokens(string[] tokens)
        {
            s_customUserAgentTokens = tokens ?? new string[0];
        }

        /// <summary>
        /// Called with the address a page opens in a new window; true means it was shown by the
        /// handler, so Internet Explorer opens no window of its own.
        /// </summary>
        public Func<Uri, bool> PopupHandler { get; set; }

        public bool ScriptErrorsSuppressed
        {
            get { return _browser.ScriptErrorsSuppressed; }
            set { _browser.ScriptErrorsSuppressed = value; }
        }

        public IWebBrowserDocument CurrentDocument
        {
            get { return _browser.Document == null ? null : new Document(_browser.Document); }
        }

        public string DocumentText
        {
            get { return _browser.DocumentText; }
            set { _browser.DocumentText = value; }
        }

        /// <summary>
        /// False hides the page while scripted steps run.
        /// </summary>
        public bool IsBrowsing
        {
            get { return _isBrowsing; }
            set
            {
                _isBrowsing = value;
                _browser.Visible = value;
                UseWaitCursor = !value;
            }
        }

        public HttpPostData PostData { get; set; }

        /// <summary>
        /// Page script reaches it as window.external.
        /// </summary>
        public object ObjectForScripting
        {
            get { return _browser.ObjectForScripting; }
            set { _browser.ObjectForScripting = value; }
        }

        private static string UserAgentHeader
        {
            get
            {
                // The same form as the add-in's own User-Agent (AugmentedOutlookAddInInfo).
                var tokens = s_customUserAgentTokens;
                return tokens.Length == 0 ? "" : "User-Agent: Outlook (" + string.Join("; ", tokens) + ")\r\n";
            }
        }

        /// <summary>
        /// Hands the cookie to Internet Explorer's cookie store of this process.
        /// </summary>
        public bool SetCookie(Cookie cookie)
        {
            return InternetExplorer.SetInProcessCookie(cookie, ApplicationSettings.UseSSL);
        }

        public void NavigateTo(string urlString)
        {
            _browser.Navigate(new Uri(urlString), null, null, UserAgentHeader);
        }

        public void NavigateTo(string urlString, HttpPostData postData)
        {
            PostData = postData;
            _browser.Navigate(new Uri(urlString), null, postData.GetBytes(),
                "Content-Type: " + postData.ContentType + "\r\n" + UserAgentHeader);
        }

        /// <summary>
        /// Reads a field of the last POST, when it was a form.
        /// </summary>
        public bool TryGetFormValue(string formKey, out string value)
        {
            value = null;
            var postData = PostData;
            if (postData == null || !postData.ContentType.StartsWith(FormContentType, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            foreach (var field in Encoding.UTF8.GetString(postData.GetBytes()).Split('&'))
            {
                var pair = field.Split(new[] { '=' }, 2);
                if (string.Equals(WebUtility.UrlDecode(pair[0]), formKey, StringComparison.OrdinalIgnoreCase))
                {
                    value = pair.Length > 1 ? WebUtility.UrlDecode(pair[1]) : "";
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The value attribute of the element with that id, or its text when it has none.
        /// </summary>
        public bool TryGetPageElementValue(string elementId, out string value)
        {
            var element = _browser.Document == null ? null : _browser.Document.GetElementById(elementId);
            if (element == null)
            {
                value = null;
                return false;
            }

            value = element.GetAttribute("value");
            if (string.IsNullOrEmpty(value))
            {
                value = element.InnerText ?? "";
            }
            return true;
        }

        private void Browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Frames complete on their own; only the page itself counts.
            if (e.Url != _browser.Url)
            {
                return;
            }

            var handler = DocumentCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void OnBeforeNavigate(object frame, string url, byte[] body, string headers, ref bool cancel)
        {
            if (frame != _browser.ActiveXInstance)
            {
                return;
            }

            headers = headers ?? "";
            if (body != null && body.Length > 0)
            {
                PostData = new PagePostData(ContentTypeOf(headers), body);
            }

            // A page's own link or form post lacks the add-in's User-Agent: it is sent again with it.
            var userAgent = UserAgentHeader;
            if (userAgent.Length > 0 && headers.IndexOf(userAgent, StringComparison.Ordinal) < 0
                && url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                cancel = true;
                BeginInvoke(new MethodInvoker(() => _browser.Navigate(new Uri(url), null, body, headers + userAgent)));
            }
        }

        private void OnNewWindow(string url, ref bool cancel)
        {
            Uri uri;
            var handler = PopupHandler;
            if (handler != null && Uri.TryCreate(url, UriKind.Absolute, out uri) && handler(uri))
            {
                cancel = true;
            }
        }

        private static string ContentTypeOf(string headers)
        {
            foreach (var line in headers.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (line.StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring("Content-Type:".Length).Trim();
                }
            }
            return FormContentType;
        }

        /// <summary>
        /// Internet Explorer's navigation events that the WinForms control does not pass on.
        /// </summary>
        [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D")]
        [InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FHidden)]
        public interface DWebBrowserEvents2
        {
            [DispId(250)]
            void BeforeNavigate2([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object url,
                [In] ref object flags, [In] ref object targetFrameName, [In] ref object postData,
                [In] ref object headers, [In, Out] ref bool cancel);

            [DispId(273)]
            void NewWindow3([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object ppDisp, [In, Out] ref bool cancel,
                [In] uint flags, [In, MarshalAs(UnmanagedType.BStr)] string urlContext,
                [In, MarshalAs(UnmanagedType.BStr)] string url);
        }

        private class SinkWebBrowser : WebBrowser
        {
            private readonly WebViewer _viewer;
            private AxHost.ConnectionPointCookie _cookie;

            public SinkWebBrowser(WebViewer viewer)
            {
                _viewer = viewer;
            }

            protected override void CreateSink()
            {
                base.CreateSink();
                _cookie = new AxHost.ConnectionPointCookie(ActiveXInstance, new Sink(_viewer), typeof(DWebBrowserEvents2));
            }

            protected override void DetachSink()
            {
                if (_cookie != null)
                {
                    _cookie.Disconnect();
                    _cookie = null;
                }
                base.DetachSink();
            }
        }

        [ClassInterface(ClassInterfaceType.None)]
        private class Sink : StandardOleMarshalObject, DWebBrowserEvents2
        {
            private readonly WebViewer _viewer;

            public Sink(WebViewer viewer)
            {
                _viewer = viewer;
            }

            public void BeforeNavigate2(object pDisp, ref object url, ref object flags, ref object targetFrameName,
                ref object postData, ref object headers, ref bool cancel)
            {
                _viewer.OnBeforeNavigate(pDisp, url as string, postData as byte[], headers as string, ref cancel);
            }

            public void NewWindow3(ref object ppDisp, ref bool cancel, uint flags, string urlContext, string url)
            {
                _viewer.OnNewWindow(url, ref cancel);
            }
        }

        private class Document : IWebBrowserDocument
        {
            private readonly HtmlDocument _document;

            public Document(HtmlDocument document)
            {
                _document = document;
            }

            public Uri Url
            {
                get { return _document.Url; }
            }

            public HtmlElement GetElementById(string id)
            {
                return _document.GetElementById(id);
            }
        }

        private class PagePostData : HttpPostData
        {
            private readonly string _contentType;
            private readonly byte[] _body;

            public PagePostData(string contentType, byte[] body)
            {
                _contentType = contentType;
                _body = body;
            }

            public override string ContentType
            {
                get { return _contentType; }
            }

            public override byte[] GetBytes()
            {
                return (byte[])_body.Clone();
            }
        }
    }
}
