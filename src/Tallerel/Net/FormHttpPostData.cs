using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Tallerel.Net
{
    /// <summary>
    /// Form fields sent as application/x-www-form-urlencoded, in the order they were added. A null
    /// value is sent as an empty field.
    /// </summary>
    public class FormHttpPostData : HttpPostData
    {
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

        public override string ContentType
        {
            get { return "application/x-www-form-urlencoded"; }
        }

        public void Add(string key, string value)
        {
            _fields.Add(new KeyValuePair<string, string>(key, value));
        }

        public void Add(IEnumerable<KeyValuePair<string, string>> values)
        {
            _fields.AddRange(values);
        }

        public override byte[] GetBytes()
        {
            var body = string.Join("&", _fields.Select(field => WebUtility.UrlEncode(field.Key) + "=" + WebUtility.UrlEncode(field.Value ?? string.Empty)));
            return Encoding.UTF8.GetBytes(body);
        }
    }
}
