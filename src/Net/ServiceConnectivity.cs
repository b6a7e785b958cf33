/*
 * Connects the add-in to the booking site and keeps the handshake result. DoConnection tries the
 * default Windows credential, then the stored one, and then keeps prompting the user while the
 * site answers unauthorized; a credential the user typed is saved once the loop ends. The final
 * response body is parsed into a ServiceHandshakeToken, which then drives the authentication mode
 * and the cookie names. The token is put into the Outlook context, and the HTTP session that
 * DoAuthentication logs in receives the credential. A network change triggers a delayed reconnect.
 */
namespace QuabeLio.Net
{
    using System;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Threading;
    using System.Windows.Forms;

    using Tallerel;
    using Tallerel.Interchange;
    using Tallerel.Serialization;

    using QuabeLio.Booking;
    using QuabeLio.Contexts;
    using QuabeLio.Localization;
    using QuabeLio.UI;
    using QuabeLio.Web;

    public class ServiceConnectivity : Connectivity
    {
        /// <summary>
        /// Fallback cookie names, used while no token has been received or when the token leaves
        /// its own names null.
        /// </summary>
        private const string DefaultWebAuthCookieName = ".ASPXAUTH";
        private const string DefaultOutlookAuthCookieName = ".ASPXAUTHOutlook";

        private readonly ICredentialsStore _credentialsStore;
        private readonly ITallerelHttpSession _httpSession;
        private readonly IOutlookContext _outlookContext;

        public ServiceConnectivity(ICredentialsStore credentialsStore, ITallerelHttpSession httpSession, IOutlookContext outlookContext)
        {
            _credentialsStore = credentialsStore;
            _httpSession = httpSession;
            _outlookContext = outlookContext;

            // The static Instance points at the most recently constructed object.
            Instance = this;
        }

        /// <summary>
        /// None until a handshake token has been received; afterwards whatever the token reports.
        /// </summary>
        public AuthenticationMode AuthenticationMode
        {
            get
            {
                if (Token == null)
                {
                    return AuthenticationMode.None;
                }
                return Token.AuthenticationMode;
            }
        }

        public static ServiceConnectivity Instance { get; private set; }

        public event EventHandler HandshakeTokenReceived;

        public NetworkCredential NetworkCredential { get; private set; }

        public string OutlookAuthCookieName
        {
            get
            {
                if (Token == null)
                {
                    return DefaultOutlookAuthCookieName;
                }

                return Token.OutlookAuthCookieName ?? DefaultOutlookAuthCookieName;
            }
        }

        public string WebAuthCookieName
        {
            get
            {
                if (Token == null)
                {
                    return DefaultWebAuthCookieName;
                }

                return Token.WebAuthCookieName ?? DefaultWebAuthCookieName;
            }
        }

        public ServiceHandshakeToken Token { get; private set; }

        protected sealed override bool DoConnection()
        {
            Log.Info(UncategorizedLogEvents.Uncategorized_304, string.Format("Connecting to: {0}", ApplicationSettings.SiteUrl));

            // Each ConnectUsing helper also records its credential in NetworkCredential.
            var serverReponse = ConnectUsingDefaultWindowsCredential();

            // Stored credentials are tried only after Windows credentials are rejected with an
            // unauthorized response, which is closed, as is each rejected one below.
            if (serverReponse.IsUnauthorized())
            {
                serverReponse.Close();
                serverReponse = ConnectUsingStoredCredential();
            }

            // Null on the first prompt, so the dialog opens empty; later prompts are prefilled
            // with the attempt just rejected.
            var askedCredentials = (NetworkCredential)null;

            while (serverReponse.IsUnauthorized())
            {
                serverReponse.Close();
                askedCredentials = AskForCredentials(askedCredentials);
                // Cancelling the dialog abandons the connection with false.
                if (askedCredentials == null) return false;

                serverReponse = ConnectToSite(askedCredentials);
            }

            // Only a credential typed by the user is persisted, and only after the site stopped
            // answering unauthorized.
            if (askedCredentials != null)
            {
                NetworkCredential = askedCredentials;
                _credentialsStore.SetCredential(askedCredentials);
            }

            // ConnectToSite yields null when the request failed without any HTTP response, for
            // example with no network.
            if (serverReponse == null) return false;

            // A non-OK status is only logged; the body is still parsed as a handshake token below,
            // and that parse decides success.
            if (serverReponse.StatusCode != HttpStatusCode.OK)
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_605, string.Format("Server responded with HTTP error: {0}-{1}", serverReponse.StatusCode, serverReponse.StatusDescription));
            }

            Log.Info(UncategorizedLogEvents.Uncategorized_305, GetConnectionSucceededMessage());

            // Short-circuits: the token is published to the Outlook context and the session only
            // if the body parsed to a non-null token.
            return ValidateServiceResponse(serverReponse)
                && OnSuccessFullConnectionToService();
        }

        protected sealed override bool DoAuthentication()
        {
            return _httpSession.Login();
        }

        /// <summary>
        /// Subscribers are told only when a token exists; the handler is copied to a local so the
        /// null check and the call use the same delegate.
        /// </summary>
        protected override void OnConnectivityChanged()
        {
            base.OnConnectivityChanged();

            if (Token != null)
            {
                var handler = HandshakeTokenReceived;
                if (handler != null) handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Blocks the calling thread for five seconds before calling Connect again; any exception
        /// from the attempt is logged and swallowed.
        /// </summary>
        protected override void OnNetworkConditionChanged()
        {
            try
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_307, "Network condition changed. Attempting to reconnect in 5 sec.");
                Thread.Sleep(TimeSpan.FromSeconds(5));
                Log.Info(UncategorizedLogEvents.Uncategorized_308, "Reconnect " + (Connect() ? "succeeded" : "failed"));
            }
            catch (Exception)
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_309, "Network reconnect failed");
            }
        }

        /// <summary>
        /// Shows a modal login dialog over the Outlook window, prefilled from previousAttempt when
        /// one is given, and returns the entered credential on OK or null on cancel.
        /// </summary>
        protected virtual NetworkCredential AskForCredentials(NetworkCredential previousAttempt)
        {
            var auth = new DomainAuthDialog(
                Images.TallerelIcon,
                Localizer.Localize(Labels.TalleRelSecurity),
                Localizer.Localize(Labels.UserName),
                Localizer.Localize(Labels.PassWord),
                Localizer.Localize(Labels.Domain),
                Localizer.Localize(Buttons.Ok),
                Localizer.Localize(Buttons.Cancel),
                Localizer.Localize(Labels.ServerLoginRequired));

            if (previousAttempt != null)
            {
                auth.Username = previousAttempt.UserName;
                auth.Password = previousAttempt.Password;
                auth.Domain = previousAttempt.Domain;
            }

            return auth.ShowDialog(_outlookContext.OutlookWindow) == DialogResult.OK
                ? new NetworkCredential(auth.Username, auth.Password, auth.Domain)
                : null;
        }

        private HttpWebResponse ConnectUsingDefaultWindowsCredential()
        {
            NetworkCredential = CredentialCache.DefaultNetworkCredentials;
            return ConnectToSite(NetworkCredential);
        }

        private HttpWebResponse ConnectUsingStoredCredential()
        {
            NetworkCredential = _credentialsStore.GetCredential();
            return ConnectToSite(NetworkCredential);
        }

        /// <summary>
        /// Issues a GET to the connect URL; a null credential leaves the client's credentials
        /// unset.
        /// </summary>
        private HttpWebResponse ConnectToSite(NetworkCredential credential)
        {
            var client = new Tallerel.Net.HttpClient
            {
                UserAgent = _outlookContext.AddInInfo.UserAgent,
                MaxNumberOfRetries = Constants.MaxNumberOfHttpRequestRetries
            };
            if (credential != null)
            {
                client.Credentials = credential;
            }

            try
            {
                return client.Get(Urls.ConnectUrl);
            }
            catch (WebException ex)
            {
                // Without a response the failure happened at the network level, so the error
                // status and the network availability are logged.
                if (ex.Response == null)
                {
                    Log.Error(UncategorizedLogEvents.Uncategorized_606, string.Format("Connection failed ({0}): {1}", ex.Status, ex.Message));
                    Log.Info(UncategorizedLogEvents.Uncategorized_310, "Is Network available: " + NetworkInterface.GetIsNetworkAvailable());
                }
                // Returning the error response lets DoConnection inspect it, for example for an
                // unauthorized status; the value is null when there was no HTTP response.
                return ex.Response as HttpWebResponse;
            }
        }

        /// <summary>
        /// Reads the whole response body and deserializes it as JSON; the result is true only when
        /// that yields a non-null token.
        /// </summary>
        private bool ValidateServiceResponse(HttpWebResponse response)
        {
            string messageBody = "";
            try
            {
                messageBody = Tallerel.Net.HttpClient.ReadResponse(response);
                Token = Serializer.JsonDeserialize<ServiceHandshakeToken>(messageBody);
                if (Token != null)
                {
                    return true;
                }
            }
            catch (FormatException)
            {
                // messageBody is logged here, so the raw text received is visible when it was not
                // in the expected format.
                Log.Error(UncategorizedLogEvents.Uncategorized_607, "Expected a ServiceHandshakeToken from server, but the response format was incorrect. Response received: " + messageBody);
            }
            catch (Exception ex)
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_608, "Could not validate server response:", ex);
            }
            return false;
        }

        private bool OnSuccessFullConnectionToService()
        {
           Log.Info(UncategorizedLogEvents.Uncategorized_306, "Handshake token received: " + Token);
           // Puts the token into the Outlook context under the key ServiceHandshakeToken and gives
           // the HTTP session the credential of the successful attempt.
           _outlookContext["ServiceHandshakeToken"] = Token;
           _httpSession.ServerCredential = NetworkCredential;
           return true;
        }

        private string GetConnectionSucceededMessage()
        {
            string message = "Connection succeeded.";
            // The default Windows credential has an empty user name, so nothing is appended in
            // that case.
            if (!(string.IsNullOrEmpty(NetworkCredential.UserName)))
            {
                message += string.Format(". Connected as {0}.", NetworkCredential.UserName);
            }
            return message;
        }
    }
}
