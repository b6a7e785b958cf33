using System;
using System.IO;
using System.Net;
using Tallerel.Serialization;

namespace Tallerel.Net
{
    /// <summary>
    /// Base of a cookie session with a web service. Every request is a POST carrying the session's
    /// user agent, credentials and cookies. A request answered with 401 logs in once (DoLogin) and
    /// is tried again; a request that gets no answer or a server error is tried again up to
    /// MaxNumberOfRetries times. Result holds the outcome of the last request.
    /// </summary>
    public abstract class HttpSession
    {
        // Requests made on this thread while logging in or out (the login request itself) must
        // not start another login when they are answered with 401.
        [ThreadStatic]
        private static int _loginDepth;

        private readonly CookieContainer _sessionCookies = new CookieContainer();

        public string UserAgent { get; set; }

        public int MaxNumberOfRetries { get; set; }

        public ICredentials Credentials { get; set; }

        public bool IsLoggedIn { get; private set; }

        public WebRequestResult Result { get; protected set; }

        protected CookieContainer SessionCookies
        {
            get { return _sessionCookies; }
        }

        public bool Login()
        {
            IsLoggedIn = WhileLoggingIn(DoLogin);
            return IsLoggedIn;
        }

        public bool Logout()
        {
            var loggedOut = WhileLoggingIn(DoLogout);
            if (loggedOut) IsLoggedIn = false;
            return loggedOut;
        }

        protected abstract bool DoLogin();

        protected abstract bool DoLogout();

        protected CommandRequest CreatePostRequest(string url, HttpPostData postData)
        {
            return new CommandRequest(url, postData);
        }

        protected QueryRequest<T> CreatePostRequest<T>(string url, HttpPostData postData)
        {
            return new QueryRequest<T>(url, postData);
        }

        protected bool TryPerformAuthenticatedRequest(CommandRequest request)
        {
            string answer;
            return TryPerform(request, out answer);
        }

        /// <summary>
        /// Runs the request and reads its JSON answer into result; an answer that is not a T
        /// fails with the FormatException in Result.
        /// </summary>
        protected bool TryPerformAuthenticatedRequest<T>(QueryRequest<T> request, out T result)
        {
            result = default(T);
            string answer;
            if (!TryPerform(request, out answer)) return false;

            try
            {
                result = Serializer.JsonDeserialize<T>(answer);
                return true;
            }
            catch (FormatException ex)
            {
                Result = new WebRequestResult(ex);
                return false;
            }
        }

        private bool TryPerform(CommandRequest request, out string answer)
        {
            bool unauthorized;
            var error = TrySend(request, out answer, out unauthorized);
            if (unauthorized && _loginDepth == 0 && Login())
            {
                error = TrySend(request, out answer, out unauthorized);
            }

            Result = new WebRequestResult(error);
            return error == null;
        }

        private Exception TrySend(CommandRequest request, out string answer, out bool unauthorized)
        {
            answer = null;
            unauthorized = false;
            try
            {
                answer = HttpClient.ReadResponse(HttpClient.Send(() => CreateWebRequest(request), MaxNumberOfRetries));
                return null;
            }
            catch (WebException ex)
            {
                // The error answer is closed here so that it does not hold a connection.
                var response = ex.Response as HttpWebResponse;
                unauthorized = response.IsUnauthorized();
                if (response != null) response.Close();
                return ex;
            }
            catch (IOException ex)
            {
                return ex;
            }
        }

        private HttpWebRequest CreateWebRequest(CommandRequest request)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(request.Url);
            webRequest.Method = "POST";
            webRequest.UserAgent = UserAgent;
            webRequest.Credentials = Credentials;
            webRequest.CookieContainer = _sessionCookies;
            webRequest.ContentType = request.PostData.ContentType;

            var body = request.PostData.GetBytes();
            webRequest.ContentLength = body.Length;
            using (var stream = webRequest.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }

            return webRequest;
        }

        private static bool WhileLoggingIn(Func<bool> action)
        {
            _loginDepth++;
            try
            {
                return action();
            }
            finally
            {
                _loginDepth--;
            }
        }
    }
}
