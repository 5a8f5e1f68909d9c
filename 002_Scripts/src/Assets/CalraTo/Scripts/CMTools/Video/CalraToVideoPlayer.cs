/*
 * Thin wrapper that exposes Play, Pause and Stop of the required VideoPlayer as public methods,
 * for example for UI events; the player is fetched in Awake.
 */
using UnityEngine;
using UnityEngine.Video;

[RequireComponent(typeof(VideoPlayer), typeof(AudioSource))]
public class CalraToVideoPlayer : MonoBehaviour
{
    public VideoPlayer VideoPlayer;

    void Awake()
    {
        VideoPlayer = GetComponent<VideoPlayer>();


    }

    public void Play()
    {
        VideoPlayer.Play();
    }
    public void Pause()
    {
        VideoPlayer.Pause();
    }
    public void Stop()
    {
        VideoPlayer.Stop();
    }
}
