/*
 * Holds a product version and an upgrade version, both required to be non-null. OfficeVersion is
 * derived anew from the product version's major number on each read.
 */
using System;

namespace QuabeLio
{
	public class OutlookVersion
	{
		public OutlookVersion(Version productVersion, Version upgradeVersion)
		{
		    if (productVersion == null)
		        throw new ArgumentNullException("productVersion");
		    if (upgradeVersion == null)
		        throw new ArgumentNullException("upgradeVersion");

		    ProductVersion = productVersion;
			UpgradeVersion = upgradeVersion;
		}

	    public Version ProductVersion { get; private set; }

	    public Version UpgradeVersion { get; private set; }

		public OfficeVersion OfficeVersion
		{
			get
			{
				OfficeVersion officeVersion;

				// The helper's success flag is ignored, so when no major number matches, this
				// returns whatever the helper left in the out value.
				OfficeVersionHelper.TryGetOfficeVersionFromProductVersion(ProductVersion, out officeVersion);
				return officeVersion;
			}
		}

	    public override string ToString()
		{
			// For example, product 16.0.1 with upgrade 2.0 gives "Outlook/16.0.1/2.0".
			return string.Format("Outlook/{0}/{1}", ProductVersion, UpgradeVersion);
		}
	}
}
