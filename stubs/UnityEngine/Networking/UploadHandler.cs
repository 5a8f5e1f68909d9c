// Stand-in for Unity's upload handlers (UnityEngine.Networking): the request body and its content type.
using System;

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }

        /// <summary>
        /// Frees nothing in this stub; Unity's Dispose releases the handler's native memory.
        /// </summary>
        public void Dispose() { }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }
}
