// Stand-in for Unity's old WWW class: a GET through UnityWebRequest that a coroutine waits on (as an IEnumerator).
using System.Collections;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : IEnumerator
    {
        private readonly UnityWebRequest m_Request;
        private readonly UnityWebRequestAsyncOperation m_Operation;

        public WWW(string url)
        {
            m_Request = new UnityWebRequest(url) { downloadHandler = new DownloadHandlerBuffer() };
            m_Operation = m_Request.SendWebRequest();
        }

        public string error => m_Request.error;

        public static string EscapeURL(string s) => UnityWebRequest.EscapeURL(s);

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !m_Operation.isDone;
        void IEnumerator.Reset() { }
    }
}
