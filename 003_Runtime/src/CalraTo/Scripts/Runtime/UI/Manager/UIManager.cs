/*
 * Switches the viewer's screens and info text in response to ArViewerManager's static events.
 * OnEnable subscribes the handlers and OnDisable removes them, so the UI reacts only while this
 * component is enabled. Each state helper turns on the screens for its phase and turns off a set
 * of others. These sets differ from helper to helper, so what stays visible after a transition
 * also depends on the previous state. Every panel field must be assigned, because the helpers call
 * SetActive on them without checks.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.AR.UI
{
    public class UIManager : MonoBehaviour
    {
        public GameObject LoadingScreen;
        public GameObject DeviceNotSupportedWindow;
        public GameObject ContentNotLoadedWindow;
        public GameObject MainScreen;

        public GameObject ScaleAndRotateScreen;
        public GameObject MoveScreen;
        public GameObject ScanScreen;
        public GameObject ObjectPlaceScreen;

        public GameObject BtnMenu;
        public GameObject Menu;

        public Text TxtInfo;

        /// <summary>
        /// PresentationEditing has no case, so entering that state leaves the current screens and
        /// text unchanged.
        /// </summary>
        private void OnArStateChanged(object sender, CalraToArState newState)
        {
            switch (newState)
            {
                case CalraToArState.Initializing:
                    ChangeInfoText("");
                    ShowLoadingScreen();
                    break;
                case CalraToArState.LoadingContent:
                    ChangeInfoText("");
                    ShowLoadingScreen();
                    break;
                case CalraToArState.SurfaceSearching:
                    SurfaceSearching();
                    break;
                case CalraToArState.ObjectPlacing:
                    ObjectPlacing();
                    break;
                case CalraToArState.Presentation:
                    // Builds the info line from the handler's bundle name and version. For
                    // example, name "chair" and version 3 give "chair - ver. 3". The version call
                    // requires a loaded bundle.
                    ChangeInfoText($"{AssetBundles.AssetBundleHandler.Instance.GetAssetBundleName()}" +
                        $" - ver. {AssetBundles.AssetBundleHandler.Instance.GetAssetBundleVersion()}");
                    Presentation();
                    break;
            }
        }

        /// <summary>
        /// Of the eight screen and window fields, this leaves only this window active. BtnMenu and
        /// Menu are not touched.
        /// </summary>
        private void AssetBundleIsNullWindow()
        {
            ContentNotLoadedWindow.SetActive(true);
            DeviceNotSupportedWindow.SetActive(false);
            LoadingScreen.SetActive(false);
            MainScreen.SetActive(false);
            ScaleAndRotateScreen.SetActive(false);
            MoveScreen.SetActive(false);
            ScanScreen.SetActive(false);
            ObjectPlaceScreen.SetActive(false);
        }

        /// <summary>
        /// Follows the same pattern, with the device-not-supported window as the only active one of
        /// the eight.
        /// </summary>
        private void DeviceNotSupported()
        {
            DeviceNotSupportedWindow.SetActive(true);
            ContentNotLoadedWindow.SetActive(false);
            LoadingScreen.SetActive(false);
            MainScreen.SetActive(false);
            ScaleAndRotateScreen.SetActive(false);
            MoveScreen.SetActive(false);
            ScanScreen.SetActive(false);
            ObjectPlaceScreen.SetActive(false);
        }

        /// <summary>
        /// Leaves DeviceNotSupportedWindow, BtnMenu and Menu as they were.
        /// </summary>
        private void ShowLoadingScreen()
        {
            LoadingScreen.SetActive(true);
            ContentNotLoadedWindow.SetActive(false);
            MainScreen.SetActive(false);
            ScaleAndRotateScreen.SetActive(false);
            MoveScreen.SetActive(false);
            ScanScreen.SetActive(false);
            ObjectPlaceScreen.SetActive(false);
        }

        private void ChangeInfoText(string text)
        {
            TxtInfo.text = text;
        }

        /// <summary>
        /// Shows the editing screen over whatever else is active and hides the menu button and
        /// menu. Other screens are not hidden here, and the same holds for EditPosition.
        /// </summary>
        private void ChangeScaleAndRotation()
        {
            ScaleAndRotateScreen.SetActive(true);
            BtnMenu.SetActive(false);
            Menu.SetActive(false);
        }

        private void EditPosition()
        {
            MoveScreen.SetActive(true);
            BtnMenu.SetActive(false);
            Menu.SetActive(false);
        }

        #region State Transition Helpers

        /// <summary>
        /// Does not hide LoadingScreen or ContentNotLoadedWindow, because the searching and placing
        /// states have already done so. Menu keeps its state while BtnMenu is shown.
        /// </summary>
        private void Presentation()
        {
            MainScreen.SetActive(true);
            BtnMenu.SetActive(true);
            ScaleAndRotateScreen.SetActive(false);
            MoveScreen.SetActive(false);
            ScanScreen.SetActive(false);
            ObjectPlaceScreen.SetActive(false);
        }

        private void ObjectPlacing()
        {
            // Keeps MainScreen on and swaps the scan screen for the placement screen.
            ObjectPlaceScreen.SetActive(true);
            ContentNotLoadedWindow.SetActive(false);
            ScanScreen.SetActive(false);
            MainScreen.SetActive(true);
            BtnMenu.SetActive(false);
            Menu.SetActive(false);
        }

        private void SurfaceSearching()
        {
            // This is the step that hides LoadingScreen once loading ends, and it makes MainScreen
            // visible.
            ScanScreen.SetActive(true);
            ContentNotLoadedWindow.SetActive(false);
            LoadingScreen.SetActive(false);
            MainScreen.SetActive(true);
            BtnMenu.SetActive(false);
            Menu.SetActive(false);
        }

        #endregion State Transition Helpers

        #region Events

        private void OnEnable()
        {
            // These events are static, so every enabled UIManager receives them. Unsubscribing in
            // OnDisable keeps disabled or destroyed managers from being called.
            ArViewerManager.AssetBundleIsNull += AssetBundleIsNullWindow;
            ArViewerManager.ArStateChanged += OnArStateChanged;

            ArViewerManager.UIChangeScaleAndRotation += ChangeScaleAndRotation;
            ArViewerManager.UIEditPosition += EditPosition;
        }

        private void OnDisable()
        {
            ArViewerManager.AssetBundleIsNull -= AssetBundleIsNullWindow;
            ArViewerManager.ArStateChanged -= OnArStateChanged;

            ArViewerManager.UIChangeScaleAndRotation -= ChangeScaleAndRotation;
            ArViewerManager.UIEditPosition -= EditPosition;
        }

        #endregion Events
    }
}
