/*
 * Wraps one file marked as AR or VR and opens it in an XR viewer. The constructor fixes the asset
 * type from the file's XR type. InitializeAssets reads metadata only when the latest version is
 * downloaded, and OpenXrExperience retries the read if needed. The metadata is a JSON string
 * stored in the image under a fixed key and parsed with Newtonsoft.Json. From it the viewer
 * receives the bundle URL, local bundle path, version and name. Dependencies must be injected
 * before OpenXrExperience, which uses the file manager's path manager.
 */
using DependencyInjectionFramework;
using Newtonsoft.Json;
using CalraTo.AssetBundles;
using CalraTo.FileManagement.CalraToFiles.Controllers;
using CalraTo.FileManagement.CalraToFiles.Enums;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.MeetingsManagement.Models;
using CalraTo.XR.Utilities;
using CalraTo.XR.Viewer;
using System;
using System.IO;
using UnityEngine;

namespace CalraTo.XR
{
    public class XRAssetController : BaseInjectingObject
    {
        private const string META_DATA_KEY = "3DViewerJSON";

        public XRAssetType Type { get; private set; }
        private CalraToFileController m_CalraToFile { get; set; }
        public XRMetaData MetaData { get; private set; }
        private ICalraToFileManager m_CalraToFileManager;
        private ImageUtilities m_ImageUtilities { get; set; }
        private BaseXrViewer m_XrViewer { get; set; }

        public XRAssetController(CalraToFileController file)
        {
            m_CalraToFile = file;
            Type = GetXrType(m_CalraToFile);
            m_ImageUtilities = new ImageUtilities();
            m_XrViewer = new XrViewer();
        }

        public override void InitializeDependencies()
        {
            InjectDependencies<ICalraToFileManager>();
            m_CalraToFileManager = Dependencies<ICalraToFileManager>();
        }

        private XRAssetType GetXrType(CalraToFileController file)
        {
            // Any XR file type other than AR or VR yields NONE.
            switch (file.FileModel.XrFileType)
            {
                case CalraToFileType.AR:
                    return XRAssetType.AR;
                case CalraToFileType.VR:
                    return XRAssetType.VR;
                default:
                    return XRAssetType.NONE;
            }
        }

        public void InitializeAssets()
        {
            // Returns without reading when the latest version is not downloaded, so MetaData stays
            // null until OpenXrExperience tries again.
            if (!m_CalraToFile.IsLatestVersionDownloaded())
            {
                return;
            }

            ReadMetaData();            
        }

        private void ReadMetaData()
        {
			// The image path is the file's folder, then the name from GetAivName(false), then the
			// file name.
			var pathAndName = Path.Combine(Path.Combine(m_CalraToFile.FileModel.Path, m_CalraToFile.GetAivName(false)), m_CalraToFile.FileModel.Name);
				var metadatasJson = m_ImageUtilities.GetMetadataFromImageForKey(pathAndName, META_DATA_KEY);
				// A missing or empty value is only logged and leaves MetaData unchanged, while
				// JSON that cannot be parsed raises an exception wrapping the parser error.
				if (!string.IsNullOrEmpty(metadatasJson))
				{
					try 
					{
						MetaData = JsonConvert.DeserializeObject<XRMetaData>(metadatasJson);						
					}
					catch(Exception e)
					{
						throw new Exception("[XR Asset Controller]: Cannot deserialize MetaData", e);
					}
				}
				else 
				{
					Debug.Log("[XR Asset Controller]: metadatasJson is null or empty");
				}
        }

        public void OpenXrExperience(PresentationMeeting presentationMeetingData)
        {
            try
            {
				Debug.Log("OpenXrExperience - Start");

				if (MetaData == null) 
				{
					ReadMetaData();
				}
				Debug.Log("OpenXrExperience - After read metadata");
				// If the second read also finds nothing, the method returns without opening a
				// viewer and without throwing.
				if (MetaData == null)
				{
					Debug.Log("OpenXrExperience - Metadata still null");
					return;
				}

				// The local bundle path joins the asset bundles folder with a file name derived
				// from the metadata URL, and this is the step that needs injected dependencies.
				XRViewerData data = new XRViewerData()
                {
                    URL = MetaData.URL,
                    FilePath = Path.Combine(m_CalraToFileManager.PathManager.AssetBundlesPath, AssetBundleManager.AssetBundleFileName(MetaData.URL, false)),
                    AssetVersion = MetaData.Version,
                    AssetType = Type,
                    AssetBundleName = MetaData.Name,
                    PresentationMeetingData = presentationMeetingData
                };    
                
				Debug.Log("OpenXrExperience - After new XRViewerData");
				
                m_XrViewer.Data = data;
                m_XrViewer.ExperienceType = Type;                
                m_XrViewer.OpenXrExperience();
				
				Debug.Log("OpenXrExperience - After OpenXrExperience");
            }
            catch (Exception e)
            {
                throw new Exception("[XR Asset Controller]: Cannot open XR expirience", e);
            }            
        }
    }
}
