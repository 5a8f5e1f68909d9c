/*
 * Async helpers over System.IO: JSON through Newtonsoft.Json, raw bytes, textures, zip packing and
 * unpacking through SharpZipLib, moves and deletes. Blocking calls that have no async form are run
 * with Task.Run.
 */
using System.IO;
using System.Threading.Tasks;
using DependencyInjectionFramework;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using UnityEngine;

namespace CalraTo.FileManagement
{
	public class FileManager : BaseInjectableObject, IFileManager
	{
		public async Task SaveJsonAsync<T>(T data, string path)
		{
			await File.WriteAllTextAsync(path, JsonConvert.SerializeObject(data));
		}

		public async Task<T> LoadJsonAsync<T>(string path)
		{
			// A missing file returns default, which is null for reference types, instead of
			// throwing.
			if (!File.Exists(path))
				return default;
			return JsonConvert.DeserializeObject<T>(await File.ReadAllTextAsync(path));
		}

		public async Task SaveFileAsync(byte[] data, string path)
		{
			await File.WriteAllBytesAsync(path, data);
		}

		public async Task<byte[]> LoadFileAsync(string path)
		{
			return await File.ReadAllBytesAsync(path);
		}

		// Adds the folder's files and subfolders to the zip, entry names taken from folderOffset on.
		public async Task CompressFolderAsync(string path, ZipOutputStream zipStream, int folderOffset)
		{
			foreach (string fileName in Directory.GetFiles(path))
			{
				var fileInfo = new FileInfo(fileName);
				// Example: with folderOffset 5 and the root "C:/a", the file "C:/a/b/c.txt" is
				// stored as "b/c.txt". CleanName makes the entry name a relative path.
				zipStream.PutNextEntry(new ZipEntry(ZipEntry.CleanName(fileName.Substring(folderOffset))) { DateTime = fileInfo.LastWriteTime, Size = fileInfo.Length });
				using (FileStream streamReader = File.OpenRead(fileName))
					await streamReader.CopyToAsync(zipStream);
				// Each entry is closed before the next one is put.
				zipStream.CloseEntry();
			}
			foreach (string folder in Directory.GetDirectories(path))
				await CompressFolderAsync(folder, zipStream, folderOffset);
		}

		public async Task<bool> ExtractZipFileAsync(string archiveFilenameIn, string password, string outFolder)
		{
			try
			{
				// The null filter extracts every entry. Only IOException is turned into false;
				// other exceptions reach the caller.
				await Task.Run(() => new FastZip { Password = password }.ExtractZip(archiveFilenameIn, outFolder, null));
				return true;
			}
			catch (IOException e)
			{
				Debug.LogError("Can not extract " + archiveFilenameIn + " (" + e.Message + ")");
				return false;
			}
		}

		public async Task<Texture2D> LoadTexture2DAsync(string path)
		{
			// The 2×2 size is a placeholder; LoadImage resizes the texture to the decoded image.
			var texture = new Texture2D(2, 2);
			texture.LoadImage(await LoadFileAsync(path));
			return texture;
		}

		public async Task MoveFileAsync(string sourcePath, string destinationPath)
		{
			// Creates the target folder first and overwrites an existing target file.
			await Task.Run(() => { Directory.CreateDirectory(Path.GetDirectoryName(destinationPath)); File.Move(sourcePath, destinationPath, true); });
		}

		public async Task DeleteFileAsync(string path)
		{
			await Task.Run(() => File.Delete(path));
		}

		public async Task DeleteDirectoryAsync(string path, bool recursive = false)
		{
			// A missing folder is not an error; nothing happens.
			if (Directory.Exists(path))
				await Task.Run(() => Directory.Delete(path, recursive));
		}

		public bool FileExsits(string path)
		{
			return File.Exists(path);
		}
	}
}
