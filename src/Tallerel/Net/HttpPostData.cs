namespace Tallerel.Net
{
    /// <summary>
    /// Body of a POST request: the bytes to send and the content type that describes them. Used
    /// by the HTTP session and by the embedded browser when it navigates with post data.
    /// </summary>
    public abstract class HttpPostData
    {
        /// <summary>
        /// Value of the Content-Type header sent with the body.
        /// </summary>
        public abstract string ContentType { get; }

        /// <summary>
        /// Returns the encoded body; a new array on every call.
        /// </summary>
        public abstract byte[] GetBytes();
    }
}
