/*
 * File system layer that is initialized with a file manager, classifies files by extension or name
 * into presentation, XR and content types, and builds a folder controller from a folder DTO and
 * login data.
 */
using CalraTo.FileManagement.CalraToFiles.Controllers;
using CalraTo.FileManagement.CalraToFiles.Dto;
using CalraTo.FileManagement.CalraToFiles.Enums;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.UserManagement.Models;
using System.Collections.Generic;

namespace CalraTo.FileManagement.CalraToFiles
{
	public interface IFileSystem
	{
		void InitializeFileSystem (ICalraToFileManager calraToFileManager);
		bool IsPresentationFormat (string extension);
		bool IsXrFormat (string fileName, out CalraToFileType fileType);
		bool IsXrFormat (string extension);
		ContentType GetContentType (string extension);

		/// <summary>
		/// sources is passed by ref, so the implementer may fill or replace the caller's
		/// dictionary.
		/// </summary>
		CalraToFolderController GetFiles(FileSystemDto folder, LoginDataModel account, ref Dictionary<string,BaseFileController> sources);
	}
}
