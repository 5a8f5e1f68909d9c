// Stand-in for the Unity engine: UnityEngine.Video (a player that keeps its state; no frames are decoded).
namespace UnityEngine.Video
{
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }

    public class VideoPlayer : Behaviour, IShownValue
    {
        public bool playOnAwake { get; set; } = true;
        public VideoRenderMode renderMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public string url { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public ushort controlledAudioTrackCount { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool isPaused => m_Paused;
        // The playhead runs with the game time while the player plays.
        private double m_Time;
        private float m_TimeSetAt;
        public double time { get => isPlaying ? m_Time + (Time.time - m_TimeSetAt) : m_Time; set { m_Time = value; m_TimeSetAt = Time.time; } }
        /// <summary>
        /// These audio calls do nothing in this stub, whereas Unity routes the player's audio
        /// tracks through them.
        /// </summary>
        public void EnableAudioTrack(ushort trackIndex, bool enabled) { }
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { }
        /// <summary>
        /// Here preparation finishes at once. In Unity, Prepare starts an asynchronous preparation
        /// and isPrepared turns true only later.
        /// </summary>
        public void Prepare() => isPrepared = true;
        private bool m_Paused;
        public void Play() { if (!isPlaying) time = m_Time; isPrepared = true; isPlaying = true; m_Paused = false; }
        public void Pause() { time = time; m_Paused = isPlaying || m_Paused; isPlaying = false; }
        public void Stop() { isPlaying = false; m_Paused = false; time = 0; }
        string IShownValue.ShownValue => isPlaying ? "playing" : m_Paused ? "paused" : "stopped";
    }
}
