/*
 * Holds a caller's action until the kiosk PIN is confirmed. ValidateKioskMode stores the success
 * and error callbacks and shows the view, and the view sends the typed PIN to ValidateKiosk.
 * ValidateKiosk then either runs and clears the stored success callback or reports the error. With
 * kiosk mode off, each request succeeds at once and the view is never shown.
 */
using System;

namespace CalraTo.Viewer.KioskMode
{
    /// <summary>
    /// Kiosk mode: the viewer is left only after the kiosk PIN is given.
    /// </summary>
    public class KioskModeController : IKioskModeController
    {
        private readonly string m_KioskPin;
        private readonly KioskModeView m_View;
        private Action m_OnValidated;
        private Action m_OnValidationError;
        private bool m_ShowErrorMessage;

        public bool KioskModeEnabled { get; }

        public KioskModeController(bool useKioskMode, string kioskPin, KioskModeView view)
        {
            KioskModeEnabled = useKioskMode;
            // A null PIN is stored as an empty string before any comparison.
            m_KioskPin = kioskPin ?? "";
            m_View = view;
            m_View?.Initialize(this);
        }

        public void ValidateKioskMode(Action onValidated, Action onValidationError, bool showErrorMessage = true)
        {
            if (!KioskModeEnabled)
            {
                onValidated?.Invoke();
                return;
            }

            // Only one pending request is kept: a second call before the PIN is given replaces the
            // earlier callbacks.
            m_OnValidated = onValidated;
            m_OnValidationError = onValidationError;
            m_ShowErrorMessage = showErrorMessage;
            m_View?.Show();
        }

        public void ValidateKiosk(string pin)
        {
            if (KioskModeEnabled && pin != m_KioskPin)
            {
                DoErrorAction();
                return;
            }

            m_View?.Hide();
            // The callback is taken and the stored ones are cleared before it runs, so a repeated
            // confirm finds nothing to run.
            var onValidated = m_OnValidated;
            m_OnValidated = null;
            m_OnValidationError = null;
            onValidated?.Invoke();
        }

        public void DoErrorAction()
        {
            // The flag comes from the last ValidateKioskMode call. The view is not hidden and the
            // error callback stays stored, so another PIN can be tried.
            if (m_ShowErrorMessage)
            {
                m_View?.ShowError();
            }

            m_OnValidationError?.Invoke();
        }
    }
}
