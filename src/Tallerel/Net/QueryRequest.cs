namespace Tallerel.Net
{
    /// <summary>
    /// A POST request whose JSON answer is read as a T.
    /// </summary>
    public class QueryRequest<T> : CommandRequest
    {
        internal QueryRequest(string url, HttpPostData postData)
            : base(url, postData)
        {
        }
    }
}
