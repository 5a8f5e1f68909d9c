// Stand-in for Unity's WWWForm: form fields sent url-encoded, as Unity does for a form without binary data.
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => m_Fields.Add(new KeyValuePair<string, string>(fieldName, value));

        internal string ContentType => "application/x-www-form-urlencoded";

        internal byte[] Encode()
        {
            var sb = new StringBuilder();
            foreach (var f in m_Fields)
                sb.Append(sb.Length > 0 ? "&" : "").Append(WebUtility.UrlEncode(f.Key)).Append('=').Append(WebUtility.UrlEncode(f.Value));
            return Encoding.UTF8.GetBytes(sb.ToString());
        }
    }
}
