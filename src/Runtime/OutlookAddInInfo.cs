/*
 * Gathers facts about the add-in, its host and its user, and turns them into custom user-agent
 * tokens. ToCustomUserAgentTokens yields two tokens: one with the user's distinguished name, and
 * one listing assembly, versions, email and host versions as comma-separated tagged values. The
 * augmented subclass joins the two into a cached user-agent string.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;


namespace QuabeLio.Runtime
{
    public class AugmentedOutlookAddInInfo : OutlookAddInInfo
    {
        private string userAgent;

        /// <summary>
        /// The full path of the folder containing the executing addin assembly.
        /// </summary>
        public string AddInProgramFolder { get; set; }

        /// <summary>
        /// User agent string carrying the custom attributes of the add-in
        /// </summary>
        public string UserAgent
        {
            get
            {
                // Built on first read and then cached, so later changes to the properties do not
                // change the string.
                if (userAgent == null)
                {
                    // The result has the form "Outlook (PNBUID: dn; PNBATTR: ASM name,AV
                    // version,...)".
                    userAgent = string.Format("Outlook ({0})", 
                        string.Join("; ", ToCustomUserAgentTokens()) );
                }
                return userAgent;
            }
        }
    }


    public class OutlookAddInInfo
    {
        public string AssemblyName { get; set; }
        public Version AssemblyVersion { get; set; }
        public OutlookVersion OutlookVersion { get; set; }
        public Version ProductVersion { get; set; }
        public string UserDistinguishedName { get; set; }
        public string UserEmailAddress { get; set; }


        public string[] ToCustomUserAgentTokens()
        {
            var pnbuid = "PNBUID: " + this.UserDistinguishedName;
            
            var pnbattr = new StringBuilder();
            pnbattr.Append("PNBATTR: ");
            var attr = new List<string>();
            attr.Add("ASM " + this.AssemblyName);
            attr.Add("AV " + this.AssemblyVersion);
            attr.Add("PV " + this.ProductVersion);
            attr.Add("UE " + this.UserEmailAddress);
            attr.Add("OV " + this.OutlookVersion.ProductVersion);
            attr.Add("OUV " + this.OutlookVersion.UpgradeVersion);
            // The values are joined with commas and no spaces; a null value leaves only its tag,
            // such as "UE ".
            pnbattr.Append( string.Join( "," , attr.ToArray() ) );

            return new[] {pnbuid, pnbattr.ToString()};
        }

    }
}
