/*
 * Keeps the add-in's settings as string values under one key of the current user's registry hive,
 * one named value per property, and keeps per-user passwords as values named by distinguished name
 * in a subkey. Reads open the key read-only, and writes create any missing key path, so nothing
 * needs setting up before the first write.
 */
using Microsoft.Win32;

namespace QuabeLio
{
	/// <summary>
	/// Application settings kept for the current user under HKCU\Software\Tallerel\QuabeLio, so
	/// they last between runs; per-user passwords are kept in its Passwords subkey by
	/// distinguished name.
	/// </summary>
	public class RegistryApplicationSettings : IApplicationSettings
	{
		private const string KeyName = @"Software\Tallerel\QuabeLio";

		public string SiteUrl
		{
			get { return Read(KeyName, "SiteUrl"); }
			set { Write(KeyName, "SiteUrl", value); }
		}

		public string ServerUserName
		{
			get { return Read(KeyName, "ServerUserName"); }
			set { Write(KeyName, "ServerUserName", value); }
		}

		public string ServerPassword
		{
			get { return Read(KeyName, "ServerPassword"); }
			set { Write(KeyName, "ServerPassword", value); }
		}

		public string ServerDomain
		{
			get { return Read(KeyName, "ServerDomain"); }
			set { Write(KeyName, "ServerDomain", value); }
		}

		public void SetPasswordForDistinguishedName(string distinguishedName, string password)
		{
			Write(KeyName + @"\Passwords", distinguishedName, password);
		}

		public string GetPasswordForDistinguishedName(string distinguishedName)
		{
			return Read(KeyName + @"\Passwords", distinguishedName);
		}

		private static string Read(string keyName, string valueName)
		{
			using (var key = Registry.CurrentUser.OpenSubKey(keyName))
			{
				// Before anything is written there is no key, so the result is null; a value
				// stored with a non-string registry type also gives null.
				return key == null ? null : key.GetValue(valueName) as string;
			}
		}

		private static void Write(string keyName, string valueName, string value)
		{
			using (var key = Registry.CurrentUser.CreateSubKey(keyName))
			{
				// Null is stored as an empty string, so a setting set to null reads back as "" and
				// not as null.
				key.SetValue(valueName, value ?? "");
			}
		}
	}
}
