/*
 * Holds the server site and login settings, plus a password kept for each distinguished name.
 */
namespace QuabeLio
{
    public interface IApplicationSettings
    {
        string SiteUrl { get; set; }

        string ServerUserName { get; set; }
        
        string ServerPassword { get; set; }

        string ServerDomain { get; set; }

        void SetPasswordForDistinguishedName(string distinguishedName, string password);

        string GetPasswordForDistinguishedName(string distinguishedName);
    }
   
}
