/*
 * Plays a slide's video file on this object's RawImage. When a slide transition completes it loads
 * if its shape's slide is the current one, and otherwise unloads if it was the active control.
 * Load finds or adds a VideoPlayer and AudioSource on the shape's GameObject, renders into a new
 * RenderTexture sized to the RectTransform and prepares the file. A coroutine then starts playback
 * and shows the texture. The static Selected field is shared by all instances, so only the last
 * loaded control unloads on disable or destroy. Initialize must run before Load, because Load
 * reads m_Shape and Filepath.
 */
using System;
using System.Collections;
using CalraTo.Utils;
using CalraTo.Viewer.Presentation.Behaviours;
using CalraTo.Viewer.Managers;
using CalraTo.Viewer.Presentation.Slides;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

namespace CalraTo.Presentation.Media
{
    public class CalraToMovieControl : InputEvents
    {
        /// <summary>
        /// The control that most recently ran Load; it is reset to null when that control's slide
        /// stops being the current one.
        /// </summary>
        public static CalraToMovieControl Selected = null;

        protected Shape m_Shape { get; set; }

        protected Renderer m_MaterialRenderer { get; set; }

        protected RawImage m_RawImage { get; set; }

        private VideoPlayer m_VideoPlayer { get; set; }

        private AudioSource m_AudioSource { get; set; }
        
        private Coroutine m_PlayVideoCoroutine { get; set; }

        private GameObject m_VideoGO { get; set; }

        public string Filepath;

        public void OnEnable()
        {
            Singleton<PresentationControlsBehaviour>.Instance.SlideManager.OnTransitionCompleted += Handle_SlideManager_OnTransitionCompleted;
            TransitionManager.OnTransitionBegin += Handle_TransitionManager_OnTransitionBegin;
        }

        /// <summary>
        /// Any transition starting anywhere stops this video and cancels a pending start, whichever
        /// slide it belongs to.
        /// </summary>
        void Handle_TransitionManager_OnTransitionBegin(object sender, EventArgs e)
        {
            TransitionBegin();
        }

        private void TransitionBegin()
        {
            Stop();
        }

        public void OnDisable()
        {
            if (Singleton<PresentationControlsBehaviour>.IsCreated && Singleton<PresentationControlsBehaviour>.Instance.SlideManager != null)
            {
                Singleton<PresentationControlsBehaviour>.Instance.SlideManager.OnTransitionCompleted -= Handle_SlideManager_OnTransitionCompleted;
            }

            // Only the selected control owns the loaded player and texture, so other instances
            // skip unloading.
            if (this == Selected)
            {
                Unload();
            }
            TransitionManager.OnTransitionBegin -= Handle_TransitionManager_OnTransitionBegin;
        }

        public void OnDestroy()
        {
            if (this == Selected)
            {
                Stop();
                Unload();
            }
        }

        public override void Click()
        {
            // Toggles playback; when paused, Play resumes from the paused time instead of
            // restarting.
            if (IsPlaying)
            {
               Pause();
            }
            else
            {
               Play();
            }

            base.Click();
        }

        /// <summary>
        /// The shape's slide ID is compared with the current slide: a match loads the video, a
        /// mismatch unloads it only if this control is Selected.
        /// </summary>
        private void Handle_SlideManager_OnTransitionCompleted(object sender, EventArgs e)
        {
            var shape = GetComponent<Shape>();

            if (shape != null)
            {
                if (shape.Slide.ID == Singleton<PresentationControlsBehaviour>.Instance.SlideManager.ActualSlideID)
                {
                    Load();
                }
                else
                {
                    if (Selected == this)
                    {
                        Unload();
                        Selected = null;
                    }
                }
            }
        }

		public virtual void Initialize(Shape shape, string filepath)
        {
            m_Shape = shape;
            Filepath = filepath;
        }

        public virtual bool IsPlaying => m_VideoPlayer != null && m_VideoPlayer.isPlaying;

        public virtual void Load()
        {
            // Selected is set first, so it is already in place while the rest of Load runs.
            Selected = this;            
            m_RawImage = GetComponent<RawImage>();
            var audioSource = m_Shape.gameObject.GetComponent<AudioSource>();
            m_AudioSource = audioSource == null ? m_Shape.gameObject.AddComponent<AudioSource>() : audioSource;
            var videoPlayer = m_Shape.gameObject.GetComponent<VideoPlayer>();
            m_VideoPlayer = (videoPlayer == null ? m_Shape.gameObject.AddComponent<VideoPlayer>() : videoPlayer);           
            m_VideoPlayer.playOnAwake = false;
            var targetRect = GetComponent<RectTransform>();
			m_VideoPlayer.renderMode = VideoRenderMode.RenderTexture;
			// Releases the render texture left by an earlier Load before a new one is assigned.
			Destroy(m_VideoPlayer.targetTexture);
			// The size comes from sizeDelta, truncated to whole pixels; for example, 640.7 by
			// 360.2 gives a 640 by 360 texture with no depth buffer.
			m_VideoPlayer.targetTexture = new RenderTexture((int)targetRect.sizeDelta.x, (int)targetRect.sizeDelta.y, 0);
            m_VideoPlayer.url = Filepath.Replace("file://", "");
            m_RawImage.material.color = Color.white;
			// Sends audio track 0 to the AudioSource found or added above, so sound follows that
			// component.
			m_VideoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
			m_VideoPlayer.EnableAudioTrack(0, true);
			m_VideoPlayer.SetTargetAudioSource(0, m_AudioSource);
			m_VideoPlayer.controlledAudioTrackCount = 1;
            m_VideoPlayer.Prepare();
            // The handle is kept so Stop can cancel playback that is waiting to start.
            m_PlayVideoCoroutine = StartCoroutine(PlayPreparedVideoCoroutine());
        }

        public virtual void Unload()
        {
            if (m_RawImage != null)
            {
                m_RawImage.enabled = true;
            }

			if (m_VideoGO)
			{
				DestroyImmediate(m_VideoGO);
			}
			if (m_VideoPlayer != null)
			{
				Destroy(m_VideoPlayer.targetTexture);
				Destroy(GetComponent<VideoPlayer>());
			}
		}

		private IEnumerator PlayPreparedVideoCoroutine()
		{
			// Waits one frame at a time until Prepare, called in Load, has finished.
			while (!m_VideoPlayer.isPrepared)
			{
				yield return null;
			}

			Play();

			while (!m_VideoPlayer.isPlaying)
			{
				yield return null;
			}

			// Only after playback has begun and 0.2 s have passed does the RawImage switch to the
			// render texture, with the full UV rect.
			yield return new WaitForSeconds(0.2f);
			m_RawImage.texture = m_VideoPlayer.targetTexture;
            m_RawImage.uvRect = new Rect(0, 0, 1, 1);
        }

        public virtual void Play()
        {
            if (m_VideoPlayer != null)
            {
                // If the player is not paused, playback restarts at time 0; a paused player
                // resumes where it stopped.
                if (!m_VideoPlayer.isPaused)
                {
                    m_VideoPlayer.time = 0;
                }
                m_VideoPlayer.Play();
            }
			
        }

        public virtual void Stop()
        {
            if (m_PlayVideoCoroutine != null)
            {
                StopCoroutine(m_PlayVideoCoroutine);
                m_PlayVideoCoroutine = null;
            }

            if (m_VideoPlayer != null)
            {
                m_VideoPlayer.Stop();
                // The time is reset to 0 so the next Play starts from the beginning.
                m_VideoPlayer.time = 0;
            }
        }

        public virtual void Pause()
        {
            if (m_VideoPlayer != null)
            {
                m_VideoPlayer.Pause();
            }
        }

        /// <summary>
        /// Downloads the URL with WWW, then calls onFailed with the error text if there is one, and
        /// otherwise onCompleted with the finished request.
        /// </summary>
        public IEnumerator LoadMediaCoroutine(string url, Action<WWW> onCompleted, Action<string> onFailed)
        {
            var www = new WWW(url);
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                onFailed(www.error);
            }
            else
            {
                onCompleted(www);
            }
        }
    }
}
