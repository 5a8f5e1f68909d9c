/*
 * Declares the media playback contract: a subclass loads media by path and name, possibly
 * streamed, and implements Play, Stop and Pause, with Action starting playback.
 */
namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    public abstract class BehaviourMedia : BehaviourAnimation
    {
        public abstract void LoadMedia(string path, string mediaName, bool stream);

        public abstract override void Play();

        public abstract override void Stop();

        public abstract override void Pause();

        public override void Action()
        {
            Play();
        }

        /// <summary>
        /// Plain settings with no logic here.
        /// </summary>
        public int StartPoint { get; set; }
        public int EndPoint { get; set; }
        public int FadeInDuration { get; set; }
        public int FadeOutDuration { get; set; }
        public bool Muted { get; set; }
        public float Volume { get; set; }
        public string MediaName { get; set; }
    }
}
