/*
 * Looks up one text metadata entry in a PNG file and returns its value, or null when the file is
 * missing or no text chunk carries the key.
 */
using System.IO;
using Hjg.Pngcs;
using Hjg.Pngcs.Chunks;

namespace CalraTo.XR.Utilities
{
    /// <summary>
    /// Utility class for XR images.
    /// </summary>
    public class ImageUtilities
    {
        /// <summary>
        /// Parse all xr metadata from image.
        /// </summary>
        public string GetMetadataFromImageForKey(string imagePath, string metaDataKey)
        {
            var fileInfo = new FileInfo(imagePath);
            if (!fileInfo.Exists)
            {
                return null;
            }

            var pngReader = FileHelper.CreatePngReader(fileInfo.FullName);

            // Reads through the whole file so the chunk list is filled, without decoding pixel
            // rows.
            pngReader.ReadSkippingAllRows();
            var chunks = pngReader.GetChunksList().GetChunks();
            foreach (var chunk in chunks)
            {
                if (ChunkHelper.IsText(chunk))
                {
                    var chunkText = (PngChunkTextVar)chunk;
                    var key = chunkText.GetKey();
                    var val = chunkText.GetVal();

                    // The key must match exactly and case-sensitively, and the first matching text
                    // chunk wins over any later ones.
                    if (key == metaDataKey)
                    {
                        return val;
                    }
                }
            }

            return null;
        }

    }
}
