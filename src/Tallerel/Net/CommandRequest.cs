namespace Tallerel.Net
{
    /// <summary>
    /// A POST request whose answer carries no data; made by <see cref="HttpSession"/> and run by
    /// its authenticated request helpers.
    /// </summary>
    public class CommandRequest
    {
        internal CommandRequest(string url, HttpPostData postData)
        {
            Url = url;
            PostData = postData;
        }

        internal string Url { get; private set; }

        internal HttpPostData PostData { get; private set; }
    }
}
