namespace QuabeLio.Net
{
    using Tallerel.Net;

    /// <summary>
    /// Form posted to the new-account page, which it prefills with these values.
    /// </summary>
    public class CreateUserPostData : FormHttpPostData
    {
        public CreateUserPostData(string displayName, string email, string distinguishedName)
        {
            Add("displayName", displayName);
            Add("email", email);
            Add("distinguishedName", distinguishedName);
        }
    }
}
