/*
 * Reads per-version metadata that is attached as an attribute to the OfficeVersion enum members.
 */
using System;

namespace QuabeLio
{
    public class OfficeVersionMetadataAttribute : Attribute
    {
        public int MajorVersionNumber { get; set; }

        public bool Supports64Bit { get; set; }
    }

    public static class OfficeVersionExtensions
    {
        public static string GetFriendlyName(this OfficeVersion officeVersion)
        {
            if (officeVersion == OfficeVersion.Unknown)
            {
                return "Unknown";
            }

            // Strips a leading "Office" from the member name, so a member named Office2010 yields
            // "2010".
            return officeVersion.ToString().Substring("Office".Length);
        }

        public static int GetMajorVersionNumber(this OfficeVersion officeVersion)
        {
            return GetMetadata(officeVersion).MajorVersionNumber;
        }

        private static OfficeVersionMetadataAttribute GetMetadata(this OfficeVersion officeVersion)
        {
            // Looks up the enum field by its name. This fails with an index error when the value
            // has no named member, or when the member lacks the metadata attribute.
            return (OfficeVersionMetadataAttribute) typeof (OfficeVersion)
                .GetMember(officeVersion.ToString("G"))[0]
                .GetCustomAttributes(typeof (OfficeVersionMetadataAttribute), false)[0];
        }
    }
}
