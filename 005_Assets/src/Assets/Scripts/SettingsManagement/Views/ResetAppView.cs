/*
 * Confirms an app data reset. Close and cancel only hide the dialog. OK shows a loading object,
 * hides the dialog and then asks the settings controller to reset the app data. The controller is
 * resolved during dependency injection, and the button listeners are attached in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using DependencyInjectionFramework;

namespace CalraTo.SettingsManagement.Views
{
    public class ResetAppView : BaseInjectingMonoBehaviour
    {
        [SerializeField] private Button m_BtnClose;
        [SerializeField] private Button m_BtnOk;
        [SerializeField] private Button m_BtnCancel;
        [SerializeField] private GameObject m_LoadingObject;

        private ISettingsController m_SettingsController;

        public override void InitializeDependencies()
        {
            InjectDependencies<ISettingsController>();
            m_SettingsController = Dependencies<ISettingsController>();
        }

        private void Start()
        {
            m_BtnCancel.onClick.AddListener(() => { gameObject.SetActive(false); });
            m_BtnClose.onClick.AddListener(() => { gameObject.SetActive(false); });
            m_BtnOk.onClick.AddListener(() => { ResetAppData(); });
        }

        private void ResetAppData()
        {
            // The loading object is switched on before this dialog hides and before the reset call
            // starts.
            m_LoadingObject.SetActive(true);
            gameObject.SetActive(false);
            m_SettingsController.ResetAppData();
        }
    }
}
