using System.Collections;
using Syritro;
using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Scene entry for a spinner sequence. It seats the player, plays the 360 video, drives the
/// timeline from the video clock, and moves to the next scene when the video completes or is
/// skipped.
/// </summary>
public class SpinnerSceneInitializer : MonoBehaviour, SceneInitializer
{
    private const string SpinnerSequenceExtra = "SpinnerSequenceExtra";

    public bool SceneInitialized { get; private set; }
    /// <summary>
    /// Attaches the sequence data to the intent under SpinnerSequenceExtra. GetSequenceData reads
    /// it back with the same key.
    /// </summary>
    public static void LoadSpinnerScene(SpinnerSequenceData sequenceData)
    {
        App app = App.Instance;
        var intent = new Intent("SpinnerSequence");
        intent.Add(SpinnerSequenceExtra, sequenceData);
        app.StartScene(intent);
    }

    private string _videoUrlFormat;
    [SerializeField]
    private GvrVideoPlayerTexture _video;
    [SerializeField]
    private AkBank _akBank;
    [SerializeField]
    private PlayableDirector _playableDirector;

    [SerializeField]
    private Transform _playerSeatTransform;

    [SerializeField]
    private SpinnerTool _spinnerTool;

    [SerializeField]
    private GameObject _text;

    public SpinnerSequenceData DefaultSequence;

    private bool _isPlaying;
    private bool _shouldSkip;
    private bool _playerFailedToStart = false;

    private Coroutine _playerPositionCheckRoutine;
    private int _headboxLayerMask;
    private void Awake()
    {
        _videoUrlFormat = "jar:file://${Application.dataPath}!/assets/Video/";
    }

    /// <summary>
    /// Order matters. The player is placed before the video starts, and the fade-in waits for the
    /// video position to advance, so the first visible frame is already aligned.
    /// </summary>
    private IEnumerator Start()
    {
        yield return App.IsDoneStartingChildren();

        // disable recenter only controller for sequence
        DollyApp.Instance.Player.GvrRecenterOnlyController.enabled = false;

        GvrControllerInput.OnControllerInputUpdated += CenterPlayerOnSeat;

        // to account for variable headsets and their distance to their floor center, we will move the player in relation
        // to their playspace scale to align their desired position with the seat position they will play from
        Vector3 headCenter;
        if (GvrHeadset.SupportsPositionalTracking)
        {
            headCenter = Camera.main.transform.position;
        }
        else
        {
            // when we can't reliably get the position of the head, we need to set it manually.
            headCenter = Camera.main.transform.parent.position;
        }

        // Subtracts the head's offset inside the player rig from the seat, so the head lands over
        // the seat rather than the rig origin. Example: seat (2, 1, 3) and head offset (0.1, 1.6,
        // -0.2) give rig x 1.9 and z 3.2.
        Vector3 targetCompensation = (_playerSeatTransform.position - DollyApp.Instance.Player.transform.InverseTransformPoint(headCenter));
        // emulating a player360 so it respects their vertical headset playspace height
        DollyApp.Instance.Player.transform.position = new Vector3(targetCompensation.x, _playerSeatTransform.position.y, targetCompensation.z);

        yield return StartCoroutine(InitScene());

        // We want to wait until the video playback is initialized before we fade in to make sure it's rendered
        // in the proper position, so the camera transition is less jarring
        // this is checking if the video is playing with a non-zero current position
        yield return new WaitUntil(ShouldFadeIn);

        // fade in from black
        DollyApp.Instance.Player.PlayerFader.FadeToInvisible();

        _headboxLayerMask = LayerMask.GetMask("HeadboxCollision");
        _playerPositionCheckRoutine = StartCoroutine(PlayerPositionCheck());

        SceneInitialized = true;

        // The first click starts playback. StartSequence then replaces the handler, so later
        // clicks only request a skip.
        OnClick += StartSequence;

        _spinnerTool.OnClick += InvokeOnClick;
        _spinnerTool.SetAsCurrentTool();
    }

    private void OnDestroy()
    {
        if (DollyApp.Instance)
        {
            DollyApp.Instance.Player.GvrRecenterOnlyController.enabled = true;
        }

        GvrControllerInput.OnControllerInputUpdated -= CenterPlayerOnSeat;

        StopCoroutine(_playerPositionCheckRoutine);
        _playerPositionCheckRoutine = null;

        AkSoundEngine.PostEvent("stop_all_sound", gameObject);

        _spinnerTool.OnClick -= InvokeOnClick;
        _spinnerTool.RemoveTool();
    }

    /// <summary>
    /// Runs on every controller update but acts only on the frame the controller reports a
    /// recenter.
    /// </summary>
    private void CenterPlayerOnSeat()
    {
        if (GvrControllerInput.Recentered)
        {
            DollyApp.Instance.Player.transform.position = _playerSeatTransform.position;
            DollyApp.Instance.Player.transform.rotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Starts with an empty delegate so OnClick() never throws when no handler is attached.
    /// </summary>
    private event System.Action OnClick = delegate {};

    /// <summary>
    /// Starts the ambience bank first, then loads the video. It waits up to about 3 seconds of
    /// frame time for Ready and calls Play whether or not Ready was reached.
    /// </summary>
    private IEnumerator InitScene()
    {
        SpinnerSequenceData sequenceData = GetSequenceData();

        // start playing ambience bed asap
        if (!string.IsNullOrEmpty(sequenceData.AkBankName))
        {
            _akBank.bankName = sequenceData.AkBankName;
            _akBank.enabled = true;
            _akBank.HandleEvent(_playerSeatTransform.gameObject);
        }

        _video.videoURL = _videoUrlFormat + sequenceData.Video;
        _video.Init();

        float elapsed = 0.0f;
        while (_video.PlayerState != GvrVideoPlayerTexture.VideoPlayerState.Ready && elapsed < 3.0f)
        {
            elapsed += Time.deltaTime;
            yield return null;
        }

        if (!_video.Play())
        {
            Debug.LogError("can't play video " + _video.videoURL);
        }

        // fallback to start anyway
        if (_video.PlayerState == GvrVideoPlayerTexture.VideoPlayerState.Idle)
        {
            // While this flag is set, VideoComplete is true, so WaitForComplete ends instead of
            // waiting on a player that never left Idle.
            _playerFailedToStart = true;
        }

        _isPlaying = true;

        StartCoroutine(WaitForComplete(sequenceData));
    }

    /// <summary>
    /// Both conditions are required: a position past zero and the Ready state.
    /// </summary>
    private bool ShouldFadeIn()
    {
        return CurrentPosition() > 0 && _video.PlayerState == GvrVideoPlayerTexture.VideoPlayerState.Ready;
    }

    private long CurrentPosition()
    {
        return _video.CurrentPosition;
    }

    private long Duration()
    {
        return _video.VideoDuration;
    }

    private bool VideoComplete()
    {
        return _playerFailedToStart || _video.PlayerState == GvrVideoPlayerTexture.VideoPlayerState.Ended;
    }

    /// <summary>
    /// Hides the prompt text and runs the video and timeline together. Assigning SkipSequence
    /// replaces every other handler on OnClick.
    /// </summary>
    private void StartSequence()
    {
        OnClick -= StartSequence;
        OnClick = SkipSequence;
        _isPlaying = true;
        _text.SetActive(false);
        _video.Play();
        _playableDirector.Play();
    }

    private void PauseSequence()
    {
        _isPlaying = false;
        _video.Pause();
        _playableDirector.Pause();
    }

    private void InvokeOnClick()
    {
        OnClick();
    }

    // we perform a CheckSphere at the player's head position.
    // PlayerPositionCheck will be coroutined once; entering or leaving the headbox changes whether the player gets recentered.
    IEnumerator PlayerPositionCheck()
    {
        // just an initial value to jump start our comparison. In order for this to work on first load,
        // we need to make sure the player starts outside the headbox.
        bool prevInside = true;

        while (enabled)
        {
            Vector3 headPos = Camera.main.transform.position;

            // we check whether or not the player's head is within the headbox.
            bool inside = Physics.CheckSphere(headPos,
                0f,
                _headboxLayerMask,
                QueryTriggerInteraction.Collide);

            // Recenter requests go out only when the head crosses the headbox boundary, not every
            // frame.
            if (prevInside != inside)
            {
                if (inside)
                {
                    OnPlayerEnterHeadbox();
                }
                else
                {
                    OnPlayerExitHeadbox();
                }
                prevInside = inside;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Leaving the headbox passes true to RequestPlayerRecenter, and entering passes false.
    /// </summary>
    private void OnPlayerExitHeadbox()
    {
        DollyApp.Instance.Player.RequestPlayerRecenter(true);
    }

    private void OnPlayerEnterHeadbox()
    {
        DollyApp.Instance.Player.RequestPlayerRecenter(false);
    }

    private void SkipSequence()
    {
        _shouldSkip = true;
    }

    /// <summary>
    /// The timeline is driven by the video clock each frame, so subtitle and sound clips stay
    /// aligned with the video.
    /// </summary>
    private IEnumerator WaitForComplete(SpinnerSequenceData sequenceData)
    {
        // wait for video to start so we know proper Duration for timeline
        if (sequenceData.TimelineAsset)
        {
            _playableDirector.playableAsset = sequenceData.TimelineAsset;
        }
        // Waits for a position past zero, or for a player that failed to start. Both video and
        // timeline are then paused, so playback resumes only on the first click.
        while (CurrentPosition() <= 0 && !VideoComplete())
        {
            yield return null;
        }

        // start paused
        PauseSequence();

        // Each frame, the skip flag is cleared while the position is within UnskippableDuration
        // (ms). Clicks made during the opening are therefore discarded, not queued.
        while (!VideoComplete())
        {
            // evaluate start/activeDuration before checking for skip
            if (CurrentPosition() <= sequenceData.UnskippableDuration)
            {
                // cancel skips before start/activeDuration
                _shouldSkip = false;
            }

            // allow skipping after activeDuration
            if (_shouldSkip)
            {
                MoveToNextScene(sequenceData);
                yield break;
            }

            if (CurrentPosition() > 0)
            {
                // Leaves the loop FadeOutTime ms before the end so the fade covers the tail.
                // Example: a 60000 ms video with FadeOutTime 1000 exits once the position passes
                // 59000.
                if (CurrentPosition() > Duration() - sequenceData.FadeOutTime)
                {
                    break;
                }
            }

            if (_isPlaying)
            {
                // Converts milliseconds to seconds, e.g. 12500 ms becomes 12.5 s. Evaluate applies
                // that time while the director stays paused.
                _playableDirector.time = CurrentPosition() / 1000.0f;
                _playableDirector.Evaluate();
            }

            yield return null;
        }

        Debug.Log("vid complete" + VideoComplete());

        // make sure we stop our timeline
        _playableDirector.Stop();

        MoveToNextScene(sequenceData);
    }

    /// <summary>
    /// The next scene starts from the fade callback. A negative FadeOutDuration passes null to the
    /// fader; a value of 500 becomes 0.5 s.
    /// </summary>
    private void MoveToNextScene(SpinnerSequenceData sequenceData)
    {
        DollyApp.Instance.Player.PlayerFader.FadeToVisible(delegate
        {
            App.Instance.StartScene(sequenceData.NextScene);
        },
        sequenceData.FadeOutDuration >= 0 ? sequenceData.FadeOutDuration / 1000.0f : (float?)null);
    }

    /// <summary>
    /// Falls back to DefaultSequence when there is no intent, no extra under the key, or the extra
    /// is null or destroyed.
    /// </summary>
    private SpinnerSequenceData GetSequenceData()
    {
        SpinnerSequenceData extra = null;

        if (App.Instance.Intent == null ||
            !App.Instance.Intent.TryGetExtra(SpinnerSequenceExtra, out extra) || !extra)
        {
            extra = DefaultSequence;
        }

        return extra;
    }
}
