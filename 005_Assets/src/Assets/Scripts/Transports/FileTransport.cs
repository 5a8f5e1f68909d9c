/*
 * Saves a byte array as the whole content of the file at FileName and loads it back. FileName must
 * be set before either call.
 */
using System.IO;

namespace CalraTo.Transports
{
    public class FileTransport : ITransport
    {
        public string FileName
        {
            get;
            set;
        }

        public void Save(byte[] data)
        {
            // Any existing file is removed first, so a shorter payload leaves no leftover bytes.
            if (File.Exists(FileName))
            {
                File.Delete(FileName);
            }

            File.WriteAllBytes(FileName, data);
        }

        public byte[] Load()
        {
            return File.ReadAllBytes(FileName);
        }
    }
}
