// Stand-in for Unity's download handlers (UnityEngine.Networking): receive a response body as it streams in.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        public byte[] data => GetData();
        public string text => GetText();

        protected virtual byte[] GetData() => null;
        protected virtual string GetText() { var d = GetData(); return d == null ? null : Encoding.UTF8.GetString(d); }
        protected virtual bool ReceiveData(byte[] data, int dataLength) => true;
        protected virtual void ReceiveContentLengthHeader(ulong contentLength)
        {
#pragma warning disable 612, 618
            ReceiveContentLength((int)contentLength);
#pragma warning restore 612, 618
        }
        [Obsolete] protected virtual void ReceiveContentLength(int contentLength) { }
        protected virtual void CompleteContent() { }
        protected virtual float GetProgress() => 0f;

        internal virtual byte[] ChunkBuffer => null;
        internal bool OnData(byte[] data, int length) => ReceiveData(data, length);
        internal void OnContentLength(ulong length) => ReceiveContentLengthHeader(length);
        internal void OnComplete() => CompleteContent();

        /// <summary>
        /// Does nothing here, where Unity's Dispose releases the handler's native resources.
        /// </summary>
        public void Dispose() { }
    }

    public class DownloadHandlerScript : DownloadHandler
    {
        private readonly byte[] m_Buffer;

        public DownloadHandlerScript() { }
        public DownloadHandlerScript(byte[] preallocatedBuffer) { m_Buffer = preallocatedBuffer; }

        internal override byte[] ChunkBuffer => m_Buffer;
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
        private readonly MemoryStream m_Stream = new MemoryStream();

        protected override bool ReceiveData(byte[] data, int dataLength) { lock (m_Stream) m_Stream.Write(data, 0, dataLength); return true; }
        protected override byte[] GetData() { lock (m_Stream) return m_Stream.ToArray(); }
    }
}
