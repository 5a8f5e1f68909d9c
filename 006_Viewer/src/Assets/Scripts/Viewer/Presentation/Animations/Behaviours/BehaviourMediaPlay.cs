/*
 * Media-play effect that attaches the shape's movie control, or reuses one already present, and
 * drives it. Play loads the media and reports the effect completed straight away, while Stop and
 * Pause pass through to the control.
 */
using CalraTo.Presentation.Media;
using CalraTo.Viewer.Presentation.Slides;

namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    /// <summary>
    /// The media-play effect of a movie or sound shape: the shape's movie control loads the media file and plays it.
    /// </summary>
    public class BehaviourMediaPlay : BehaviourMedia
    {
        private CalraToMovieControl m_MovieControl;

        /// <summary>
        /// LoadMedia must run first, because the other methods use the control it sets.
        /// </summary>
        public override void LoadMedia(string path, string mediaName, bool stream)
        {
            MediaName = mediaName;
            m_MovieControl = GetComponent<CalraToMovieControl>() ? GetComponent<CalraToMovieControl>() : gameObject.AddComponent<CalraToMovieControl>();
            m_MovieControl.Initialize(GetComponent<Shape>(), path);
        }

        public override void Play()
        {
            m_MovieControl.Load();
            InvokeOnCompleted();
        }

        public override void Stop()
        {
            m_MovieControl.Stop();
        }

        public override void Pause()
        {
            m_MovieControl.Pause();
        }

        public override void Complete()
        {
            // Completing the effect starts the media only when it is not already playing, so
            // running media is not loaded again.
            if (!m_MovieControl.IsPlaying)
            {
                Play();
            }
        }
    }
}
