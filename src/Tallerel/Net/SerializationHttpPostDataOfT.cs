namespace Tallerel.Net
{
    /// <summary>
    /// Typed form of <see cref="SerializationHttpPostData"/>: a value of T sent as a JSON body.
    /// </summary>
    public class SerializationHttpPostData<T> : SerializationHttpPostData
    {
        public SerializationHttpPostData(T data)
            : base(data)
        {
        }
    }
}
