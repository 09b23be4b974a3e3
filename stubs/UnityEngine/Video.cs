// Stand-in for the engine's video player (UnityEngine.Video): it reports what it is asked to do
// on the log; the host ends a video with EndVideo.
namespace UnityEngine.Video
{
    public enum VideoRenderMode
    {
        CameraNearPlane
    }

    public class VideoClip : Object
    {
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler loopPointReached;

        public Camera targetCamera { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public VideoClip clip { get; set; }
        public string url { get; set; }
        public bool isLooping { get; set; }
        public bool isPlaying { get; private set; }
        public long frame { get; set; }

        public void Play()
        {
            isPlaying = true;
            Debug.Log("[video] " + name + " plays " + (clip != null ? clip.name : url) + " from frame " + frame);
        }

        public void Pause()
        {
            isPlaying = false;
            Debug.Log("[video] " + name + " paused");
        }

        public void Stop()
        {
            isPlaying = false;
            frame = 0;
            Debug.Log("[video] " + name + " stopped");
        }

        /// <summary>The host's end of the video: a loop restarts it, else playing stops; both report
        /// loopPointReached.</summary>
        public void EndVideo()
        {
            if (!isLooping) isPlaying = false;
            frame = 0;
            if (loopPointReached != null) loopPointReached(this);
        }
    }
}
