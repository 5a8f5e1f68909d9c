/*
 * Creates an AssetSettings component on this GameObject during Awake and hands it the two
 * inspector-assigned settings objects, exposing the result as Controller.
 */
using UnityEngine;
using CalraTo.Viewer.Settings;

namespace CalraTo.CmTools
{
    /// <summary>
    /// Plugin for initialization containing properties'values.
    /// </summary>
    public class AssetSettings_CM : MonoBehaviour
    {
        [SerializeField, Tooltip("General asset settings.")]
        private GeneralSettings m_GeneralSettings;

        [SerializeField, Tooltip("Visual asset settings.")]
        private VisualSettings m_VisualSettings;

        public AssetSettings Controller { get; private set; }

        void Awake()
        {
            // Controller stays null until Awake has run, so reads made earlier get null.
            Controller = gameObject.AddComponent<AssetSettings>();
            Controller.Initialize(m_GeneralSettings, m_VisualSettings);            
        }
    }
}
