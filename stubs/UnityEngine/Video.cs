// Stand-in for Unity's video player, a device: it fetches the video's address, raises its
// events and prints what plays; it decodes nothing.
using System;
using UnityEngine.Networking;

namespace UnityEngine.Video
{
    public enum VideoSource { Url }
    public enum VideoAudioOutputMode { Direct }
    public enum VideoRenderMode { RenderTexture }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public event EventHandler prepareCompleted;
        public event ErrorEventHandler errorReceived;
        UnityWebRequest fetch;

        public bool playOnAwake { get; set; } = true;
        public VideoSource source { get; set; }
        public string url { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        /// <summary>
        /// Width, height and audioTrackCount stay 0 in this stub even after prepareCompleted,
        /// unlike Unity.
        /// </summary>
        public uint width { get; private set; }
        public uint height { get; private set; }
        public ushort audioTrackCount { get; private set; }
        public bool isPlaying { get; private set; }

        public void Prepare() { fetch = UnityWebRequest.Get(url); fetch.SendWebRequest(); }

        void Update()
        {
            if (fetch == null || !fetch.isDone) return;
            var done = fetch; fetch = null;
            if (done.result != UnityWebRequest.Result.Success) { errorReceived?.Invoke(this, done.error); return; }
            Console.WriteLine($"[video] {url} ready, {done.downloadHandler.data.Length} bytes");
            prepareCompleted?.Invoke(this);
        }

        public void Play() { isPlaying = true; Console.WriteLine("[video] playing " + url); }
        public void Pause() { isPlaying = false; Console.WriteLine("[video] paused " + url); }
        public void Stop() { isPlaying = false; fetch = null; Console.WriteLine("[video] stopped " + url); }
        /// <summary>
        /// The volume is ignored here, unlike Unity.
        /// </summary>
        public void SetDirectAudioVolume(ushort trackIndex, float volume) { }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// The game names this namespace but calls nothing in it.
    /// </summary>
    public static class SceneManager { }
}
