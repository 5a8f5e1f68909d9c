/*
 * Builds a POST request from a string dictionary by adding each entry to a WWWForm, with a bearer
 * header when a token was given.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace CalraTo.Http
{
    public class FormRequest : BaseHttpRequest
    {
        /// <summary>
        /// Set once by the constructor and enumerated in full each time a web request is built.
        /// </summary>
        private Dictionary<string, string> m_Fields { get; set; }

        public FormRequest(string url, Dictionary<string, string> fields, string accessToken = "") : base(url, accessToken)
        {
            Method = "POST";
            m_Fields = fields;
        }

        public override UnityWebRequest BuildUnityWebRequest()
        {
            WWWForm form = new WWWForm();
            foreach (var field in m_Fields)
            {
                // An entry with a null key or value is logged and skipped rather than added, and
                // the request is still sent without it.
                if (field.Key == null || field.Value == null)
                {
                    Debug.LogErrorFormat("FORM ERROR: {0}", field.Key == null ? "key" : $"value {field.Key}");
                }
                else
                {
                    form.AddField(field.Key, field.Value);
                }
            }

            UnityWebRequest webRequest = UnityWebRequest.Post(Url, form);
            return UseAuthorization(webRequest);
        }
    }
}
