/*
 * Holds the identity of a mail profile's user and the profile's Exchange settings. All six values
 * are set once by the constructor, stored as given without validation, and afterwards only
 * readable, because the setters are private.
 */
namespace QuabeLio
{
	public class OutlookProfile
	{
		public string DisplayName { get; private set; }
		public string UserDistinguishedName { get; private set; }
		public string UserEntryID { get; private set; }
		public string UserEmailAddress { get; private set; }
		public bool IsExchangeProfile { get; private set; }
		public bool NonCachedExchangeMode { get; private set; }

		public OutlookProfile(string displayName, string distinguishedName, string entryID, string emailAddress, bool isExchangeProfile, bool nonCachedExchangeMode)
		{
			DisplayName = displayName;
			UserDistinguishedName = distinguishedName;
			UserEntryID = entryID;
			UserEmailAddress = emailAddress;
			IsExchangeProfile = isExchangeProfile;
			NonCachedExchangeMode = nonCachedExchangeMode;
		}
	}
}
