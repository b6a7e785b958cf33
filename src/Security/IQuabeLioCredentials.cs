namespace QuabeLio.Security
{
    /// <summary>
    /// Credentials of the current user, keyed by distinguished name.
    /// </summary>
    public interface IQuabeLioCredentials
    {
        /// <summary>
        /// Gets the distinguished name.
        /// </summary>
        /// <value>
        /// The distinguished name.
        /// </value>
        string DistinguishedName { get; }

        /// <summary>
        /// Gets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        string Password { get; }


        /// <summary>
        /// Clears the stored distinguished name and password.
        /// </summary>
        void ClearCredentials();
    }
}
