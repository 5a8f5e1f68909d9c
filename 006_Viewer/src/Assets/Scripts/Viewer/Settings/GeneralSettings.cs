/*
 * Inspector-editable settings asset holding two flags, both true by default, exposed read-only and
 * creatable from the CalraTo/General Settings menu.
 */
using UnityEngine;

namespace CalraTo.Viewer.Settings
{
	[CreateAssetMenu(fileName = "GeneralSettings", menuName = "CalraTo/General Settings")]
	public class GeneralSettings : DefaultAssetSettings
	{
		[SerializeField]
		private bool m_UseDefaultCamera = true;
		public bool UseDefaultCamera { get { return m_UseDefaultCamera; } }

		[SerializeField]
		private bool m_DisableSwipe = true;
		public bool DisableSwipe { get { return m_DisableSwipe; } }
	}
}
