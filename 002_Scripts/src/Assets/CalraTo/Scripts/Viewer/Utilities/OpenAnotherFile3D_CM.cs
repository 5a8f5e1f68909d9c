using UnityEngine;
using CalraTo.Utilities;

namespace CalraTo.CmTools
{
    /// <summary>
    /// Utility class contains methods for extracting and opening a .3d file on the basis of a presentation name.
    /// The presentation name refers here to the original file name, e.g. myPresentation.pptx. Be careful of capitalization.
    /// </summary>
    public class OpenAnotherFile3D_CM : MonoBehaviour
    {
        [SerializeField, Tooltip("Enter presentation name with .pptx extension.")]
        private string m_PresentationName;

        private OpenAnotherFile3D m_Controller { get; set; }

        public void OpenFile()
        {
            // A null or empty name does nothing.
            if (string.IsNullOrEmpty(m_PresentationName)) return;

            // The controller is reused while the name is unchanged and rebuilt when the inspector
            // name differs from its PresentationName.
            if (m_Controller == null || m_Controller.PresentationName != m_PresentationName)
            {
                m_Controller = new OpenAnotherFile3D(m_PresentationName);
            }

            m_Controller.OpenFileAsync();
        }
    }
}
