/*
 * Contract for loading and showing a presentation. It has async steps to load the presentation and
 * its assets and to build its scheme and itself, events around loading and arrow visibility, and
 * slide navigation.
 */
using UnityEngine;
using System.Threading.Tasks;
using System;
using CalraTo.Viewer.KioskMode;
using CalraTo.Viewer.AssetControllers;

namespace CalraTo.Viewer.Presentation
{
    public interface IPresentationManager
    {
        event EventHandler OnLoadingBegan;
        event EventHandler<bool> OnUIArrowsEnabled;
        event EventHandler OnLoadingCompleted;

        bool EnableUIArrows { get; set; }

        Task LoadPresentationAsync();
        Task LoadAssetsAsync();
        Task BuildPresentationSchemeAsync();
        Task BuildPresentation();

        void ClearMemory();

        /// <summary>
        /// These methods return void despite the Async suffix, so callers cannot await them or
        /// observe their failures.
        /// </summary>
        void GoToSlideAsync(int id);
        void PrepareSildesAsync(int id);
        void GoToNextSlideAsync();
        void GoToPreviousSlideAsync();
        void Init3DAssetsForSlide(int newID, int oldID);

        _2DAssetController AssetController2D { get; }
        IKioskModeController KioskModeController { get; }
    }
}
