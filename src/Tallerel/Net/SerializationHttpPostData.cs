using System.Text;
using Tallerel.Serialization;

namespace Tallerel.Net
{
    /// <summary>
    /// An object sent as a UTF-8 JSON body. The object is serialized when the post data is
    /// created, so later changes to it are not sent.
    /// </summary>
    public class SerializationHttpPostData : HttpPostData
    {
        private readonly string _json;

        public SerializationHttpPostData(object data)
        {
            _json = Serializer.JsonSerialize(data);
        }

        public override string ContentType
        {
            get { return "application/json"; }
        }

        public override byte[] GetBytes()
        {
            return Encoding.UTF8.GetBytes(_json);
        }
    }
}
