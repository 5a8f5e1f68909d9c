/*
 * Scene-wide singleton that holds the presentation and slide managers set by Initialize and
 * forwards navigation, preparation and 3D asset calls to them. The PresentationManager forwards
 * use ?. and do nothing before Initialize, while GetSlide and GetActualSlide read SlideManager
 * directly and need Initialize to have run.
 */
using CalraTo.Viewer.Presentation.Slides;
using UnityEngine;
using CalraTo.Viewer.Managers;

namespace CalraTo.Viewer.Presentation.Behaviours
{
    public class PresentationControlsBehaviour : Singleton<PresentationControlsBehaviour>
    {
        public IPresentationManager PresentationManager { get; private set; }
        public SlideManager SlideManager { get; private set; }

        public void Initialize(IPresentationManager presentationManager, SlideManager slideManager)
        {
            PresentationManager = presentationManager;
            SlideManager = slideManager;
        }

        public void GoToSlideAsync(int id) => PresentationManager?.GoToSlideAsync(id);

        public void GoToNextSlideAsync() => PresentationManager?.GoToNextSlideAsync();

        public void GoToPreviousSlideAsync() => PresentationManager?.GoToPreviousSlideAsync();

        public void PrepareSlidesAsync(int id) => PresentationManager?.PrepareSildesAsync(id);

        public void Init3DAssetsForSlide(int newID, int oldID) => PresentationManager?.Init3DAssetsForSlide(newID,oldID);

        public Slide GetSlide( int id) => SlideManager.GetSlide(id);

        /// <summary>
        /// Looks up the slide whose ID SlideManager reports as the actual one.
        /// </summary>
        public Slide GetActualSlide() => SlideManager.GetSlide(SlideManager.ActualSlideID);

    }
}
