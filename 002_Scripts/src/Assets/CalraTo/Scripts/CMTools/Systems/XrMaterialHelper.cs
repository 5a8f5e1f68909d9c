using UnityEngine;

namespace CalraTo.XR.EventSystem
{

    /// <summary>
    /// The component changes specific material thas has defined ID accordingly in Editor.
    /// </summary>
    public class XrMaterialHelper : MonoBehaviour
    {
        public int EditedMaterialId;
        private MeshRenderer m_MeshRenderer;

        void Awake()
        {
            m_MeshRenderer = GetComponent<MeshRenderer>();
        }

        public void ChangeMaterialWithDefinedId(Material mat)
        {
            // An index outside the material count is ignored silently.
            if (m_MeshRenderer.materials.Length > EditedMaterialId)
            {
                // The materials getter returns a copy of the array, so it must be assigned back
                // for the change to show.
                var materials = m_MeshRenderer.materials;
                materials[EditedMaterialId] = mat;
                m_MeshRenderer.materials = materials;
            }
        }
    }
}
