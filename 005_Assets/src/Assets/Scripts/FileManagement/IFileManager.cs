/*
 * Injectable file I/O. It saves and loads JSON and bytes, compresses and extracts zips with
 * SharpZipLib, loads textures, and moves and deletes files and folders.
 */
using DependencyInjectionFramework;
using CalraTo.Utils;
using System.Threading.Tasks;
using UnityEngine;
using ICSharpCode.SharpZipLib.Zip;

namespace CalraTo.FileManagement
{
	public interface IFileManager : IInjectable
	{
		Task SaveJsonAsync<T>(T data, string path);
		Task<T> LoadJsonAsync<T>(string path);        
        Task SaveFileAsync(byte[] data, string path);
		Task<byte[]> LoadFileAsync (string path);

		Task CompressFolderAsync (string path, ZipOutputStream zipStream, int folderOffset);
		Task<bool> ExtractZipFileAsync (string archiveFilenameIn, string password, string outFolder);

		Task<Texture2D> LoadTexture2DAsync(string path);
		Task MoveFileAsync(string sourcePath, string destinationPath);
		Task DeleteFileAsync (string path);
		Task DeleteDirectoryAsync (string path, bool recursive = false);
		/// <summary>
		/// FileExsits is the only synchronous member.
		/// </summary>
		bool FileExsits(string path);
	}
}
