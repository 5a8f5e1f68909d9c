// Stand-in for the Unity engine: the old WWW class (URL escaping; a GET whose error is read).
using System;
using System.Net.Http;
using System.Text;
using System.Web;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        private volatile bool m_Done;
        public WWW(string url)
        {
            new HttpClient().GetAsync(url).ContinueWith(t =>
            {
                if (t.IsFaulted) error = t.Exception.InnerException.Message;
                else if (!t.Result.IsSuccessStatusCode) error = $"{(int)t.Result.StatusCode} {t.Result.ReasonPhrase}";
                m_Done = true;
            });
        }
        public string error { get; private set; }
        public override bool keepWaiting => !m_Done;
        public static string EscapeURL(string s) => HttpUtility.UrlEncode(s, Encoding.UTF8);
    }
}
