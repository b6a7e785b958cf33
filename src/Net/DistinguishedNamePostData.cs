namespace QuabeLio.Net
{
    using Tallerel.Net;

    /// <summary>
    /// Form with the one field that names a user by distinguished name.
    /// </summary>
    public class DistinguishedNamePostData : FormHttpPostData
    {
        public DistinguishedNamePostData(string distinguishedName)
        {
            Add("distinguishedName", distinguishedName);
        }
    }
}
