/*
 * Plays a video on the main camera's near plane, with optional close, restart and play/pause
 * buttons, and on finish or close jumps to a labelled syncpoint. Initialize binds the VideoPlayer
 * on the module's GameObject and finds the three buttons by scene name. It reads callbackSP,
 * autoPlay and showControls from params, then picks a source: a clip from Resources under videos/,
 * or failing that the first web asset's URL. Execute enables the buttons, wires their click
 * handlers and starts playback if autoPlay is set. SetInvisible stops the video and disables and
 * unhooks the buttons before the base hide.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class VideoPlay : Module
{
    protected VideoPlayer videoPlayer;
    protected VideoClip videoClip;
    protected string callback;
    protected bool autoPlay;
    protected bool showControls;

    private GameObject btn_close;
    private GameObject btn_pfs;
    private GameObject btn_ps;
    public Sprite playImg;
    public Sprite pauseImg;

    protected float volume;
    protected AudioHighPassFilter hpf;
    protected AudioLowPassFilter lpf;
    public float Volume
    {
        get
        {
            return volume;
        }
        set
        {
            volume = value;
        }
    }

    protected virtual int VideoIndex { get; set; }
   
    protected override void Initialize(JSONNode module)
    {
        videoPlayer = GetGameObject().GetComponent<VideoPlayer>();
        // GameObject.Find returns null when no active object has the given name, so the camera and
        // the three buttons are expected in the scene under these exact names when Initialize
        // runs.
        videoPlayer.targetCamera = GameObject.Find("Main Camera").GetComponent<Camera>();

        btn_close = GameObject.Find("Button_Close");
        btn_pfs = GameObject.Find("Button_PFS");
        btn_ps = GameObject.Find("Button_PS");

        videoPlayer.renderMode = VideoRenderMode.CameraNearPlane;

        callback = module["params"]["callbackSP"].Value;
        autoPlay = module["params"]["autoPlay"].AsBool;
        showControls = module["params"]["showControls"].AsBool;
        

        webAssets = new List<WebAsset>();
        // loopPointReached fires when playback reaches the end of the video and routes to
        // DoCallback, which hides the video and jumps to the syncpoint.
        videoPlayer.loopPointReached += EndReached;
        // A non-empty clip name takes precedence, and web assets are read only when no clip is
        // named.
        if (parameters["clip"] != null && parameters["clip"] != string.Empty)
        {
            videoPlayer.clip = (VideoClip) Resources.Load("videos/" + (string) parameters["clip"]);
        }
        else if (module["webAssets"].AsArray.Count > 0)
        {
            foreach (JSONNode a in module["webAssets"].AsArray)
            {
                webAssets.Add(new WebVideoAsset(a));
            }
            // SetClip runs as a coroutine and points the player's url at the first web asset.
            StartCoroutine(SetClip());
        }
        videoPlayer.isLooping = Loop;
    }
    
    public override IEnumerator Execute()
    {
        // Show controls
        if (showControls)
        {
            btn_close.GetComponent<Image>().enabled = true;
            btn_close.GetComponent<UnityEngine.UI.Button>().enabled = true;
            // AddListener appends a handler each time it is called, and SetInvisible clears all of
            // them with RemoveAllListeners.
            btn_close.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(DoCallback);

            btn_pfs.GetComponent<Image>().enabled = true;
            btn_pfs.GetComponent<UnityEngine.UI.Button>().enabled = true;
            btn_pfs.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(PlayFromStart);

            btn_ps.GetComponent<Image>().enabled = true;
            btn_ps.GetComponent<UnityEngine.UI.Button>().enabled = true;
            btn_ps.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(PlayPauseToggle);
        }

        // Autoplay
        if (autoPlay)
        {
            videoPlayer.Play();
        }
        yield return null;
    }

    public override void SetInvisible()
    {
        //Hide video and stop playback
        videoPlayer.Stop();

        
        btn_ps.GetComponent<Image>().enabled = false;
        btn_ps.GetComponent<UnityEngine.UI.Button>().enabled = false;
        btn_ps.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();

        btn_pfs.GetComponent<Image>().enabled = false;
        btn_pfs.GetComponent<UnityEngine.UI.Button>().enabled = false;
        btn_pfs.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();

        btn_close.GetComponent<Image>().enabled = false;
        btn_close.GetComponent<UnityEngine.UI.Button>().enabled = false;
        btn_close.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();

        base.SetInvisible();
    }

    void EndReached(VideoPlayer vp)
    {
        DoCallback();
    }

    public void DoCallback()
    {
        // Hide
        SetInvisible(); // hide video
        // Hiding comes first, so the video has stopped before the jump; an empty or null label
        // only hides.
        if (callback != string.Empty && callback != null)
        {
            int syncID = GetQList().GetSyncpointIndexByLabel(callback);
            // A result of -1 or less skips the jump and logs the missing label instead.
            if (syncID > -1)
                GetQList().Execute(syncID);//call GetQList().Execute(syncpoint) from parent class to call coroutine
            else
                Debug.Log(string.Format("No syncpoint with label {0}", callback));
        }
    }

    public void PlayPauseToggle()
    {
        if (videoPlayer.isPlaying)
        {
            videoPlayer.Pause();
            // The sprite shows the action the next tap will take: play after a pause, pause after
            // play.
            if (showControls)
            { btn_ps.GetComponentInChildren<Image>().sprite = playImg; }
        }
        else
        {
            videoPlayer.Play();
            if (showControls)
            { btn_ps.GetComponentInChildren<Image>().sprite = pauseImg; }
        }
    }

    public void PlayFromStart()
    {
        // Seeking to frame 0 and then playing restarts from the beginning whether the video was
        // paused or playing; the button swaps to the pause sprite even when showControls is off.
        videoPlayer.frame = 0;
        videoPlayer.Play();
        btn_ps.GetComponentInChildren<Image>().sprite = pauseImg;
    }
    
    protected virtual IEnumerator SetClip()
    {
        VideoIndex = 0;
        // VideoIndex is reset to 0 so the first web asset plays; both SetClip and VideoIndex are
        // virtual, so a subclass can pick another asset.
        videoPlayer.url = webAssets[VideoIndex].Url;
        yield return null;
    }
}
