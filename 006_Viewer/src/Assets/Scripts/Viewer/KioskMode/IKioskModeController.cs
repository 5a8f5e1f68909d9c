/*
 * Kiosk mode contract: it reports whether the mode is on and validates it with success and error
 * callbacks. It also checks a PIN.
 */
using System;

namespace CalraTo.Viewer.KioskMode
{
    public interface IKioskModeController
    {
        bool KioskModeEnabled { get; }
        void ValidateKioskMode(Action onValidated, Action onValidationError, bool showErrorMessage = true);
        void ValidateKiosk(string pin);
        void DoErrorAction();
    }
}
