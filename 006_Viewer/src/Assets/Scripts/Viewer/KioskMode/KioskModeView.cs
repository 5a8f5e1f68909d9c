/*
 * PIN dialog that sends the typed PIN to its controller on confirm and hides itself on cancel.
 * Initialize wires the buttons and starts the dialog hidden, and Show clears earlier input and
 * error text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.Viewer.KioskMode
{
    /// <summary>
    /// The PIN dialog of the kiosk mode, shown when the viewer is to be left.
    /// </summary>
    public class KioskModeView : MonoBehaviour
    {
        [SerializeField] private InputField m_PinInput;
        [SerializeField] private Button m_ConfirmButton;
        [SerializeField] private Button m_CancelButton;
        [SerializeField] private Text m_ErrorText;

        private IKioskModeController m_Controller;

        public void Initialize(IKioskModeController controller)
        {
            m_Controller = controller;
            // The lambda reads the field's text at click time, not when the listener is added.
            m_ConfirmButton.onClick.AddListener(() => m_Controller.ValidateKiosk(m_PinInput.text));
            m_CancelButton.onClick.AddListener(Hide);
            Hide();
        }

        public void Show()
        {
            m_PinInput.text = "";
            m_ErrorText.text = "";
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void ShowError()
        {
            // The wrong PIN is cleared so the next attempt starts empty while the error text
            // stays.
            m_PinInput.text = "";
            m_ErrorText.text = "Wrong PIN";
        }
    }
}
