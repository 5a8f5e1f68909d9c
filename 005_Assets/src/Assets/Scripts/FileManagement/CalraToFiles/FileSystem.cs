/*
 * Builds the app's folder/file controller tree from a FileSystemDto tree by recursion.
 * InitializeFileSystem must run first, because every controller and path lookup goes through the
 * stored manager. Local paths come from the user's storages folder: Folders/<store path>,
 * Files/<id>, Backgrounds/<path or _root>.png and Thumbnails/<path>.png. Each file controller is
 * also recorded in the caller's sources dictionary under its UniqueID.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalraTo.FileManagement.CalraToFiles.Controllers;
using CalraTo.FileManagement.CalraToFiles.Dto;
using CalraTo.FileManagement.CalraToFiles.Enums;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.FileManagement.CalraToFiles.Models;
using CalraTo.UserManagement.Models;

namespace CalraTo.FileManagement.CalraToFiles
{
	// Turns the server's store tree into the app's folder/file controllers, kept under the user's offline storages.
	public class FileSystem : IFileSystem
	{
		/// <summary>
		/// Keys are lowercase extensions with a leading dot; any other key maps to Other.
		/// </summary>
		private static readonly Dictionary<string, ContentType> s_ContentTypes = new Dictionary<string, ContentType>
		{
			{ ".ppt", ContentType.Presentation }, { ".pptx", ContentType.Presentation }, { ".pdf", ContentType.PDF },
			{ ".xls", ContentType.XLS }, { ".xlsx", ContentType.XLS }, { ".jpg", ContentType.IMG }, { ".png", ContentType.IMG }, { ".gif", ContentType.IMG },
			{ ".doc", ContentType.DOC }, { ".docx", ContentType.DOC }, { ".aiv", ContentType.AIV }, { ".mov", ContentType.VID }, { ".mp4", ContentType.VID },
			{ ".mpeg", ContentType.VID }, { ".flv", ContentType.VID }, { ".avi", ContentType.VID }, { ".wmv", ContentType.VID }, { ".ar", ContentType.AR }, { ".vr", ContentType.VR },
		};

		private ICalraToFileManager m_CalraToFileManager;

		public void InitializeFileSystem(ICalraToFileManager calraToFileManager)
		{
			m_CalraToFileManager = calraToFileManager;
		}

		public ContentType GetContentType(string extension)
		{
			// Lowercased first, so ".PDF" gives PDF; a null extension gives Other.
			return s_ContentTypes.TryGetValue(extension?.ToLowerInvariant() ?? "", out var type) ? type : ContentType.Other;
		}

		public bool IsPresentationFormat(string extension)
		{
			return GetContentType(extension) == ContentType.Presentation;
		}

		public bool IsXrFormat(string fileName, out CalraToFileType fileType)
		{
			var contentType = GetContentType(Path.GetExtension(fileName));
			// Example: "scene.ar" gives AR and returns true; "deck.pptx" gives CASUAL and returns
			// false.
			fileType = contentType == ContentType.AR ? CalraToFileType.AR : contentType == ContentType.VR ? CalraToFileType.VR : CalraToFileType.CASUAL;
			return fileType != CalraToFileType.CASUAL;
		}

		public bool IsXrFormat(string extension)
		{
			// Path.GetExtension(".ar") returns ".ar", so a bare extension works here as well as a
			// file name.
			return IsXrFormat(extension, out _);
		}

		/// <summary>
		/// The dictionary is filled in place; a later file with the same UniqueID replaces the
		/// earlier one.
		/// </summary>
		public CalraToFolderController GetFiles(FileSystemDto folder, LoginDataModel account, ref Dictionary<string, BaseFileController> sources)
		{
			var storages = m_CalraToFileManager.PathManager.GetOfflineUserStoragesPath(account.ID);
			return GetFolder(folder, null, storages, sources);
		}

		private CalraToFolderController GetFolder(FileSystemDto dto, CalraToFolderController parent, string storages, Dictionary<string, BaseFileController> sources)
		{
			var folder = new CalraToFolderController(m_CalraToFileManager);
			var model = new CalraToFolderModel
			{
				Children = new List<BaseFileController>(),
				Background = new BackgroundModel { Path = Path.Combine(storages, "Backgrounds", (dto.Path == "" ? "_root" : dto.Path) + ".png"), Checksum = dto.Settings?.Style?.backgroundImageChecksum },
			};
			// The folder's model is set before its children are built, and those children get this
			// controller as their parent.
			folder.Model = Fill(model, dto, parent, Path.Combine(storages, "Folders", dto.Path ?? ""), storages);

			foreach (var item in dto.Items ?? Enumerable.Empty<FileSystemDto>())
			{
				if (item.Type == FileTypes.Folder)
				{
					model.Children.Add(GetFolder(item, folder, storages, sources));
					continue;
				}

				// Only the out type is used: AR, VR or CASUAL.
				IsXrFormat(item.Name, out var xrType);
				var file = new CalraToFileController(m_CalraToFileManager);
				var fileModel = new CalraToFileModel
				{
					Version = item.Version,
					Extension = item.Extension ?? Path.GetExtension(item.Name),
					Conversions = item.Convertions ?? new List<ConversionInfoDto>(),
					LastModified = item.LastModified,
					XrFileType = xrType,
				};
				file.Model = Fill(fileModel, item, folder, Path.Combine(storages, "Files", item.Id.ToString()), storages);
				// Set after Fill because the filter lookup reads the filled model.
				fileModel.OnDemand = m_CalraToFileManager.GetLocalOnDemandFilter(fileModel)?.OnDemand ?? false;
				file.Initialize();
				model.Children.Add(file);
				sources[fileModel.UniqueID] = file;
			}

			// Initialized only after all of its children have been added.
			folder.Initialize();
			return folder;
		}

		private static BaseFileModel Fill(BaseFileModel model, FileSystemDto dto, CalraToFolderController parent, string path, string storages)
		{
			model.Id = dto.Id;
			model.Name = dto.Name ?? Path.GetFileName(dto.Path);
			model.Path = path;
			model.StorePath = dto.Path;
			model.Store = dto.Store;
			model.Parent = parent;
			model.FileType = dto.Type;
			model.Settings = dto.Settings;
			if (parent != null)
			{
				// Only non-root entries get a thumbnail path.
				model.Thumbnail = new ThumbnailModel { Name = model.Name, Path = Path.Combine(storages, "Thumbnails", dto.Path + ".png") };
			}
			return model;
		}
	}
}
