using System;
using System.IO;
using System.Net;
using System.Text;

namespace Tallerel.Net
{
    /// <summary>
    /// GET client without cookies. A request that gets no answer or a server error (5xx) is tried
    /// again up to MaxNumberOfRetries times.
    /// </summary>
    public class HttpClient
    {
        public string UserAgent { get; set; }

        public int MaxNumberOfRetries { get; set; }

        public ICredentials Credentials { get; set; }

        /// <summary>
        /// Returns the answer of a successful request. An error status throws a WebException whose
        /// Response holds the answer; no answer at all throws one whose Response is null.
        /// </summary>
        public HttpWebResponse Get(string url)
        {
            return Send(() =>
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.UserAgent = UserAgent;
                request.Credentials = Credentials;
                return request;
            }, MaxNumberOfRetries);
        }

        /// <summary>
        /// Reads the whole body as UTF-8 text and closes the response.
        /// </summary>
        public static string ReadResponse(HttpWebResponse response)
        {
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Sends a fresh request from createRequest for each attempt. Failures without an answer
        /// and 5xx answers are tried again; the last failure, or any other error status, is thrown
        /// with its response left open for the caller.
        /// </summary>
        internal static HttpWebResponse Send(Func<HttpWebRequest> createRequest, int maxNumberOfRetries)
        {
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    return (HttpWebResponse)createRequest().GetResponse();
                }
                catch (WebException ex)
                {
                    var response = ex.Response as HttpWebResponse;
                    if (attempt >= maxNumberOfRetries || (response != null && (int)response.StatusCode < 500)) throw;
                    if (response != null) response.Close();
                }
            }
        }
    }
}
