/*
 * Pairs compression and decompression of a Texture2D, each returning a Texture2D.
 */
using UnityEngine;

public interface ITextureCompressor
{
    Texture2D Compress(Texture2D texture);
    Texture2D Decompress(Texture2D texture);
}
