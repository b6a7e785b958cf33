using System;

namespace QuabeLio
{
	/// <summary>
	/// Every member reads SettingsProvider, which must be set before first use or a
	/// NullReferenceException follows.
	/// </summary>
	public static class ApplicationSettings
	{
		/// <summary>
		/// Gets or sets the provider.
		/// </summary>
		/// <value>The provider.</value>
		public static IApplicationSettings SettingsProvider { get; set; }

		/// <summary>
		/// Gets or sets the site URL.
		/// </summary>
		/// <value>The site URL.</value>
		public static String SiteUrl
		{
			get { return SettingsProvider.SiteUrl; }
			set { SettingsProvider.SiteUrl = value; }
		}

		/// <summary>
		/// Sets the password.
		/// </summary>
		/// <param name="distinguishedName">Name of the active directory user</param>
		/// <param name="password">The password</param>
		public static void SetPasswordForDistinguishedName(String distinguishedName, String password)
		{
			SettingsProvider.SetPasswordForDistinguishedName(distinguishedName, password);
		}

		/// <summary>
		/// Gets the password.
		/// </summary>
		/// <param name="distinguishedName">Name of the active directory user</param>
		/// <returns></returns>
		public static String GetPasswordForDistinguishedName(String distinguishedName)
		{						
			return SettingsProvider.GetPasswordForDistinguishedName(distinguishedName);
		}

		/// <summary>
		/// Gets or sets the server user name.
		/// </summary>
		/// <value>The server user name.</value>
		public static string ServerUserName
		{
			get { return SettingsProvider.ServerUserName; }
			set { SettingsProvider.ServerUserName = value; }
		}

		/// <summary>
		/// Gets or sets the server password.
		/// </summary>
		/// <value>The server password.</value>
		public static string ServerPassword
		{
			get { return SettingsProvider.ServerPassword; }
			set { SettingsProvider.ServerPassword = value; }
		}

		/// <summary>
		/// Gets or sets the server domain.
		/// </summary>
		/// <value>The server domain.</value>
		public static string ServerDomain
		{
			get { return SettingsProvider.ServerDomain; }
			set { SettingsProvider.ServerDomain = value; }
		}

		public static bool UseSSL
		{
			// Any site URL starting with "https", in any case, counts as SSL; a null SiteUrl
			// throws.
			get { return SiteUrl.ToLowerInvariant().StartsWith("https"); }
		}
	}
}
