/*
 * Serializable four-part version number with settable parts, converting to and from
 * System.Version.
 */
using System;

namespace Tallerel.Interchange
{
	[Serializable]
	public class VersionInfo
	{
		public int Major { get; set; }
		public int Minor { get; set; }
		public int Build { get; set; }
		public int Revision { get; set; }

		public VersionInfo()
		{
		}

		public VersionInfo(int major, int minor, int build, int revision)
			: this(new Version(major, minor, build, revision))
		{
		}

		public VersionInfo(Version version)
		{
			Major = version.Major;
			Minor = version.Minor;
			Build = version.Build;
			Revision = version.Revision;
		}

		/// <summary>
		/// System.Version rejects negative parts, so this and ToString throw
		/// ArgumentOutOfRangeException if any part is below zero.
		/// </summary>
		public Version ToVersion()
		{
			return new Version(Major, Minor, Build, Revision);
		}

		public override string ToString()
		{
			return ToVersion().ToString();
		}
	}
}
