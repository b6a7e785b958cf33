namespace QuabeLio.Security
{
    /// <summary>
    /// Credentials of the current user: the distinguished name of the profile and the password
    /// stored for it in the application settings.
    /// </summary>
    public class QuabeLioCredentials : IQuabeLioCredentials
    {
        private readonly IApplicationSettings _settings;

        public QuabeLioCredentials(string distinguishedName, IApplicationSettings settings)
        {
            DistinguishedName = distinguishedName;
            _settings = settings;
        }

        public string DistinguishedName { get; private set; }

        /// <summary>
        /// Read from the settings each time, so a password stored by the login page is used at once.
        /// </summary>
        public string Password
        {
            get { return _settings.GetPasswordForDistinguishedName(DistinguishedName) ?? ""; }
        }

        public void ClearCredentials()
        {
            _settings.SetPasswordForDistinguishedName(DistinguishedName, "");
        }
    }
}
