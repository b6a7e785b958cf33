/*
 * Maps a product version to the OfficeVersion member, other than Unknown, whose major version
 * number matches. The return value says whether the result is a real version.
 */
using System;
using System.Linq;

namespace QuabeLio
{
	public static class OfficeVersionHelper
	{
		public static bool TryGetOfficeVersionFromProductVersion(Version productVersion, out OfficeVersion officeVersion)
		{
			// SingleOrDefault throws InvalidOperationException if two non-Unknown members report
			// the same major number.
			officeVersion = Enum.GetValues(typeof(OfficeVersion)).Cast<OfficeVersion>()
                .Where(x => x != OfficeVersion.Unknown)
				.SingleOrDefault(x => x.GetMajorVersionNumber() == productVersion.Major);

			return officeVersion != OfficeVersion.Unknown;
		}
	}
}
