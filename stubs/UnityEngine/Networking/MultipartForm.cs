// Stand-in for Unity's multipart form sections (UnityEngine.Networking), sent by UnityWebRequest.Post as multipart/form-data.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        public MultipartFormDataSection(string name, byte[] data) { sectionName = name; sectionData = data; }

        public string sectionName { get; }
        public byte[] sectionData { get; }
        public string fileName => null;
        public string contentType => null;
    }

    internal static class MultipartForm
    {
        internal static byte[] Serialize(List<IMultipartFormSection> sections, string boundary)
        {
            var ms = new MemoryStream();
            void Write(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
            foreach (var s in sections)
            {
                Write($"--{boundary}\r\nContent-Disposition: form-data; name=\"{s.sectionName}\"");
                if (!string.IsNullOrEmpty(s.fileName)) Write($"; filename=\"{s.fileName}\"");
                Write("\r\n");
                if (!string.IsNullOrEmpty(s.contentType)) Write($"Content-Type: {s.contentType}\r\n");
                Write("\r\n");
                if (s.sectionData != null) ms.Write(s.sectionData, 0, s.sectionData.Length);
                Write("\r\n");
            }
            Write($"--{boundary}--\r\n");
            return ms.ToArray();
        }
    }
}
