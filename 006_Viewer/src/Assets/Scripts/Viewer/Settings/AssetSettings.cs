/*
 * Supplies GeneralSettings and VisualSettings. Initialize injects both objects. When either is
 * unset or destroyed, its property loads a default from Resources at DefaultAssetSettings/<type
 * name>, for example DefaultAssetSettings/GeneralSettings. If that load returns null, it is
 * retried on the next read.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace CalraTo.Viewer.Settings
{
    public class AssetSettings : MonoBehaviour
    {
		private const string DEFAULT_SETTINGS_PATH = "DefaultAssetSettings";
		
		GeneralSettings m_GeneralSettings;
		VisualSettings m_VisualSettings;

		public GeneralSettings GeneralSettings
        {
            get 
            {
				// Unity's bool conversion also treats a destroyed asset as missing.
				if (!m_GeneralSettings)
                {
					m_GeneralSettings = GetDefaultSettings<GeneralSettings>();
				}
				return m_GeneralSettings;
			}
        }

		public VisualSettings VisualSettings
		{
			get
			{
				if (!m_VisualSettings)
				{
					m_VisualSettings = GetDefaultSettings<VisualSettings>();
				}
				return m_VisualSettings;
			}
		}

		public void Initialize(GeneralSettings generalSettings, VisualSettings visualSettings)
        {
			m_GeneralSettings = generalSettings;
			m_VisualSettings = visualSettings;
        }

		private T GetDefaultSettings<T>() where T : DefaultAssetSettings
        {
			string settingsName = typeof(T).Name;
			return Resources.Load<T>(Path.Combine(DEFAULT_SETTINGS_PATH, settingsName));
		}

	}
}
