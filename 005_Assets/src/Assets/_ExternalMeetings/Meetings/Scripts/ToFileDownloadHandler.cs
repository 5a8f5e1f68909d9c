/*
 * Streams a UnityWebRequest download to a file instead of keeping it in memory. The constructor
 * creates or truncates the file. ReceiveData appends each chunk. The content-length callbacks set
 * the expected size that GetProgress divides by, and CompleteContent closes the stream. Cancel
 * stops further writes and, when removeFileOnAbort is set, deletes the partial file.
 */
using System.IO;
using UnityEngine.Networking;

public class ToFileDownloadHandler : DownloadHandlerScript
{
    private int received = 0;
    /// <summary>
    /// -1 means no length header has arrived yet; GetProgress reports 0 until one does.
    /// </summary>
    private int expected = -1;
    private bool canceled = false;
    private string filepath;

    public bool removeFileOnAbort { get; set; }

    private FileStream fileStream;

    public ToFileDownloadHandler(byte[] buffer, string filepath) : base(buffer)
    {
        this.filepath = filepath;
        // FileMode.Create truncates an existing file at filepath.
        fileStream = new FileStream(filepath, FileMode.Create, FileAccess.Write);
    }

    /// <summary>
    /// Null because the bytes go to disk, not to a memory buffer.
    /// </summary>
    protected override byte[] GetData() { return null; }

    protected override bool ReceiveData(byte[] data, int dataLength)
    {
        if (data == null || data.Length < 1)
        {
            // Returning false tells Unity to abort the download.
            return false;
        }

        // Counted even after Cancel, so progress keeps advancing while writes are skipped.
        received += dataLength;

        if (!canceled)
        {
            fileStream.Write(data, 0, dataLength);
        }

        return true;
    }

    protected override float GetProgress()
    {
        if (expected < 0) return 0;

        // With 512 of 2048 expected bytes received, progress is 0.25.
        return (float)received / expected;
    }

    protected override void CompleteContent()
    {
        fileStream.Close();
    }

    [System.Obsolete]
    protected override void ReceiveContentLength(int contentLength)
    {
        expected = contentLength;
    }

    protected override void ReceiveContentLengthHeader(ulong contentLength)
    {
        expected = (int)contentLength;
    }

    public void Cancel()
    {
        canceled = true;
        // With canceled set, later ReceiveData calls skip writing to the closed stream.
        fileStream.Close();

        if (removeFileOnAbort)
        {
            File.Delete(filepath);
        }
    }

    /// <summary>
    /// Closing again after CompleteContent or Cancel is harmless, because a FileStream may be
    /// closed more than once.
    /// </summary>
    public void Dispose()
    {
        fileStream.Close();
        base.Dispose();
    }
}
