/*
 * Plays facial animation clips in step with Wwise sound events (AkSoundEngine) and copies the
 * resulting face values to a sibling FaceFxSkin. PlayAnimation cancels any pending start, and its
 * coroutine stops the previous playback, picks the named clip from Conversations and enters
 * PRE_AUDIO. Update then advances the clock and posts the sound once audio_start_time is reached
 * (AUDIO_SYNC). It follows the sound's play position, moves to POST_AUDIO when the end-of-event
 * callback clears the sound id, and returns to READY after the clip length. The finished callback
 * gets false on normal completion and true when playback is stopped or replaced.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Syritro;

public class CharacterFaceFx : MonoBehaviour
{
    public string EVENT_TRACK_NAME = "_eventtrack";

    // Animation states
    protected enum play_state_enum
    {
        READY,
        PRE_AUDIO,
        AUDIO_SYNC,
        POST_AUDIO
    }

    // Animation signal values
    protected string _soundEvent;
    protected string animation_name;
    /// <summary>
    /// READY means idle; any other value makes IsPlaying() true and keeps Update advancing the
    /// clock.
    /// </summary>
    protected play_state_enum play_state;

    /// <summary>
    /// Seconds of clip time before the sound is posted; PlayAnimation resets it to 0 and then takes
    /// AudioStartTimes at the clip's Conversations index when one exists.
    /// </summary>
    public float audio_start_time = 0;

    public float open;
    public float W;
    public float ShCh;
    public float FV;
    public float PBM;
    public float wide;
    public float tBack;
    public float tTeeth;
    public float tRoof;
    public float Eyebrow_Raise;
    public float Blink;
    public float Squint;
    public float Head_Pitch_Pos;
    public float Head_Pitch_Neg;
    public float Head_Yaw_Pos;
    public float Head_Yaw_Neg;
    public float Head_Roll_Pos;
    public float Head_Roll_Neg;
    public float Eyes_Yaw_Neg;
    public float Eyes_Yaw_Pos;
    public float Eyes_Pitch_Pos;
    public float Eyes_Pitch_Neg;

    /// <summary>
    /// Parallel to Conversations: entry i is the audio offset for clip i, and a shorter array
    /// leaves later clips at offset 0 when started through PlayAnimation.
    /// </summary>
    public float[] AudioStartTimes;

    /// <summary>
    /// Called from Update when Blink is above zero and was not on the last playing frame.
    /// </summary>
    public Action OnBlink = null;

    public AnimationClip[] Conversations;

    public AnimationClip[] EventAnimations;
    public AnimationClip[] GenericFaceAnimations;

    private bool _manualActivation = false;

    // Sound variables
    private bool _soundActive = false;
    /// <summary>
    /// Play position in seconds; _soundDuration holds the engine's duration, which Update treats as
    /// milliseconds.
    /// </summary>
    private float _soundTime = 0;
    private float _animationTime = 0;
    private float _soundDuration = 0;
    /// <summary>
    /// Playing ID returned by PostEvent; 0 means no sound, and the end-of-event callback sets it
    /// back to 0.
    /// </summary>
    private uint _currentSoundEvId = 0;
    /// <summary>
    /// _prepareAborted holds the caller's callback while PlayAnimationCoroutine is still preparing;
    /// the coroutine moves it here once setup is done.
    /// </summary>
    private Action<bool> _finishedAction = null;
    private Action<bool> _prepareAborted = null;
    /// <summary>
    /// Set when PlayAnimation starts the coroutine and cleared when the coroutine finishes its
    /// setup.
    /// </summary>
    private Coroutine StartPlayCouroutine = null;

    public string[] FBCNames;
    private bool _isBlinking = false;
    /// <summary>
    /// UpdateAnimation starts scanning the clip's events at this index, so events already sent are
    /// not sent again.
    /// </summary>
    private int _numEventsPerformed = 0;
    private FaceFxSkin _faceFxSkin;

    private AnimationClip _currentAnimation;

    public AnimationCurve BlendCurve;

    private bool _cinematicMode = false;

    public bool CinematicMode
    {
        get { return _cinematicMode; }
        set { _cinematicMode = value; }
    }

    public bool IsPlaying(string name)
    {
        return animation_name == name;
    }

    public bool ManualActivation
    {
        get { return _manualActivation; }
        set
        {
            if (_manualActivation != value)
            {
                _manualActivation = value;
                // Turning manual activation off resets the face only when nothing is playing, so
                // an ongoing playback keeps its pose.
                if (_manualActivation)
                {
                    SetBoneAnimsActive(true);
                }
                else if (play_state == play_state_enum.READY)
                {
                    SetBoneAnimsActive(false);
                }
            }
        }
    }

    public bool IsFBCAnimation(string animationName)
    {
        bool isAnimation = false;

        foreach (string name in FBCNames)
        {
            if (name == animationName)
            {
                isAnimation = true;
                break;
            }
        }

        return isAnimation;
    }

    public string GetCurrentAnimation()
    {
        return !IsPlaying() ? string.Empty : animation_name;
    }

    public float GetCurrentAnimationLength()
    {
        return _currentAnimation == null ? 0 : _currentAnimation.length;
    }

    // Use this for initialization
    void Awake()
    {
        animation_name = string.Empty;
        _faceFxSkin = GetComponent<FaceFxSkin>();
    }

    public float GetEvalTime()
    {
        return _animationTime;
    }

    #region MonoBehaviour

    void OnEnable()
    {
        Reset();
    }

    void StopCurrentRunning()
    {
        // A pending PlayAnimation is cancelled: any callbacks it holds get true before the
        // coroutine is stopped.
        if (StartPlayCouroutine != null)
        {
            if (_finishedAction != null)
            {
                _finishedAction(true);
                _finishedAction = null;
            }

            if (_prepareAborted != null)
            {
                _prepareAborted(true);
                _prepareAborted = null;
            }

            StopCoroutine(StartPlayCouroutine);
        }
    }

    public void Reset()
    {
        // Reset runs on every OnEnable, so a re-enabled component starts in READY with its face
        // values zeroed.
        StopCurrentRunning();

        _manualActivation = false;
        _cinematicMode = false;

        _isBlinking = false;
        ResetValues();
        _soundTime = 0;
        _soundDuration = 0;
        _soundActive = false;
        this.play_state = play_state_enum.READY;
        animation_name = string.Empty;

        _currentAnimation = null;
    }

    public bool IsPlaying()
    {
        return play_state != play_state_enum.READY;
    }

    public void PlayAnimation(string animName, string soundEvent, Action<bool> finishedAction = null)
    {
        StopCurrentRunning();

        // The callback waits in _prepareAborted until setup is done, so cancelling before then
        // still reports true.
        _prepareAborted = finishedAction;

        StartPlayCouroutine = StartCoroutine(PlayAnimationCoroutine(animName, soundEvent));
    }

    public void StopAnimation()
    {
        // Runs as a coroutine because stopping may wait for the sound engine to report the sound's
        // end.
        StartCoroutine(StopAnimationCoroutine());
    }

    public void SetCurrentAnimation(string animName)
    {
        // Same clip lookup as PlayAnimationCoroutine, but it stops no sound, samples no first
        // frame and keeps the old audio_start_time when there is no offset entry.
        for (int i = 0; i < Conversations.Length; ++i)
        {
            AnimationClip clip = Conversations[i];
            if (clip != null && clip.name == animName)
            {
                _numEventsPerformed = 0;
                _currentAnimation = clip;
                _animationTime = 0;
                if (AudioStartTimes != null && AudioStartTimes.Length > i)
                {
                    audio_start_time = AudioStartTimes[i];
                }

                play_state = play_state_enum.PRE_AUDIO;
                break;
            }
        }
    }

    public void UpdateAnimation(float evalTime, bool triggerAnimEvents)
    {
        bool playAnimation = _currentAnimation != null;

        if (playAnimation)
        {
            // Past the clip's end the pose is not sampled again, so the last sampled pose stays.
            if (evalTime <= _currentAnimation.length)
            {
                _currentAnimation.SampleAnimation(gameObject, evalTime);
            }

            if (triggerAnimEvents)
            {
                AnimationEvent[] animEvents = _currentAnimation.events;

                List<AnimationEvent> dueEvents = new List<AnimationEvent>();
                // Example: events at 0.2, 0.5 and 0.9 s, one already sent, and evalTime 0.6: only
                // the 0.5 s event is due, and the count becomes 2.
                for (int i = _numEventsPerformed; i < animEvents.Length; ++i)
                {
                    AnimationEvent animEvent = animEvents[i];
                    if (animEvent.time < evalTime)
                    {
                        dueEvents.Add(animEvent);
                    }
                }

                foreach (AnimationEvent animEvent in dueEvents)
                {
                    // The first non-default parameter picks what is sent: a nonzero float, then a
                    // non-empty string, then an object reference, else the int, which may be 0.
                    if (Mathf.Abs(animEvent.floatParameter) > Mathf.Epsilon)
                    {
                        SendMessage(animEvent.functionName, animEvent.floatParameter, animEvent.messageOptions);
                    }
                    else if (animEvent.stringParameter != string.Empty)
                    {
                        SendMessage(animEvent.functionName, animEvent.stringParameter, animEvent.messageOptions);
                    }
                    else if (animEvent.objectReferenceParameter != null)
                    {
                        SendMessage(animEvent.functionName, animEvent.objectReferenceParameter, animEvent.messageOptions);
                    }
                    else
                    {
                        SendMessage(animEvent.functionName, animEvent.intParameter, animEvent.messageOptions);
                    }
                }

                _numEventsPerformed += dueEvents.Count;
            }
        }

        SetFaceFxSkinPoseAnims();
    }

    public void Update()
    {
        if (_cinematicMode) //don't mix with unique spline
        {
            return;
        }

        // Fires when Blink rises above zero; _isBlinking is updated at the end of the playing
        // branch below.
        if (!_isBlinking && Blink > 0.0f)
        {
            if (OnBlink != null)
            {
                OnBlink();
            }
        }

        if (_soundActive)
        {
            int currentTime = 0;
            // Polling the position works because the event was posted with
            // AK_EnableGetSourcePlayPosition.
            AKRESULT result = AkSoundEngine.GetSourcePlayPosition(_currentSoundEvId, out currentTime);
            if (result != AKRESULT.AK_Fail)
            {
                // The play position comes in milliseconds; e.g. 1500 becomes 1.5 seconds.
                _soundTime = currentTime / 1000.0f;
            }
        }

        if (this.play_state != play_state_enum.READY || _manualActivation)
        {
            float oldAnimationTime = _animationTime;

            bool useAnim = _currentAnimation != null;
            float clipLength = useAnim ? _currentAnimation.length : 0;

            // Without a clip, the run length comes from the sound's duration (2500 ms gives 2.5
            // s); with neither it is 0, so POST_AUDIO ends at once.
            float animLength = useAnim ? clipLength : (_soundActive ? _soundDuration / 1000.0f : 0.0f);

            _animationTime += Time.deltaTime;

            if (this.play_state == CharacterFaceFx.play_state_enum.PRE_AUDIO)
            {
                // Uses the time before this frame's step, so an offset of 0 posts the sound on the
                // first playing frame.
                if (oldAnimationTime >= this.audio_start_time)
                {
                    PlayAudioFunction();
                    this.play_state = CharacterFaceFx.play_state_enum.AUDIO_SYNC;
                }
            }

            if (this.play_state == CharacterFaceFx.play_state_enum.AUDIO_SYNC)
            {
                if (_soundActive)
                {
                    // Adjust animation timer to match FaceFX audio system with delay offset
                    if (_soundTime > 0)
                    {
                        // The timer follows the audio's play position plus the start offset.
                        _animationTime = _soundTime + audio_start_time;
                    }
                }
                else if (_currentSoundEvId == 0)
                {
                    // AK_EndOfEvent clears the sound id, which moves the state on to POST_AUDIO;
                    // until the duration callback comes in, the sound is not active yet.
                    this.play_state = CharacterFaceFx.play_state_enum.POST_AUDIO;
                    _soundActive = false;
                }
            }

            // Playback ends only when the sound has ended and the clock has passed the length: a 3
            // s clip whose sound ends at 2.4 s stays in POST_AUDIO until the clock passes 3 s.
            if (play_state == play_state_enum.POST_AUDIO && (_animationTime >= animLength))
            {
                this.animation_name = string.Empty;
                SetBoneAnimsActive(false);

                _currentAnimation = null;
                this.play_state = CharacterFaceFx.play_state_enum.READY;

                if (_finishedAction != null)
                {
                    _finishedAction(false);
                    _finishedAction = null;
                }
            }

            // Still runs on the frame playback ends; with no clip left, only the zeroed fields
            // reach the skin.
            UpdateAnimation(_animationTime, true);
            _isBlinking = (Blink > 0.0f);
        }
    }

    #endregion

    #region UpdateMethods

    /// <summary>
    /// Copies twelve mouth and face fields to the skin; the head and eye fields are not sent here.
    /// </summary>
    protected void SetFaceFxSkinPoseAnims()
    {
        _faceFxSkin.SetAmount(FaceFxSkin.BoneAnimType.Open, open);
        _faceFxSkin.SetAmount(FaceFxSkin.BoneAnimType.W, W);
        _faceFxSkin.SetAmount(FaceFxSkin.BoneAnimType.PBM, PBM);
        _faceFxSkin.SetAmount(FaceFxSkin.BoneAnimType.FV, FV);
        _faceFxSkin.SetAmount(FaceFxSkin.BoneAnimType.ShCh, ShCh);
        _faceFxSkin.SetAmount(FaceFxSkin.BoneAnimType.Wide, wide);
        _faceFxSkin.SetAmount(FaceFxSkin.BoneAnimType.TBack, tBack);
        _faceFxSkin.SetAmount(FaceFxSkin.BoneAnimType.TRoof, tRoof);
        _faceFxSkin.SetAmount(FaceFxSkin.BoneAnimType.TTeeth, tTeeth);
        _faceFxSkin.SetAmount(FaceFxSkin.BoneAnimType.Eyebrow_Raise, Eyebrow_Raise);
        _faceFxSkin.SetAmount(FaceFxSkin.BoneAnimType.Blink, Blink);
        _faceFxSkin.SetAmount(FaceFxSkin.BoneAnimType.Squint, Squint);
    }

    private void ResetValues()
    {
        open = 0;
        W = 0;
        PBM = 0;
        FV = 0;
        ShCh = 0;
        wide = 0;
        tBack = 0;
        tRoof = 0;
        tTeeth = 0;
        Eyebrow_Raise = 0;
        Blink = 0;
        Squint = 0;
    }

    #endregion

    #region private methods

    /// <summary>
    /// Only deactivation acts: it zeroes the face fields and pushes them to the skin, while true
    /// changes nothing here.
    /// </summary>
    private void SetBoneAnimsActive(bool active)
    {
        if (!active)
        {
            ResetValues();

            SetFaceFxSkinPoseAnims();
        }
    }

    private IEnumerator StopAnimationCoroutine()
    {
        if (this._soundActive)
        {
            // Waits for the end-of-event callback to clear _soundActive before resetting the
            // state.
            AkSoundEngine.StopPlayingID(this._currentSoundEvId);
            yield return new WaitUntil(() => this._soundActive == false);
        }

        SetBoneAnimsActive(false);
        this.play_state = play_state_enum.READY;
        _currentAnimation = null;

        if (_finishedAction != null)
        {
            _finishedAction(true);
            _finishedAction = null;
        }
    }

    private IEnumerator PlayAnimationCoroutine(string animName, string soundEvent)
    {
        // The previous playback is fully stopped, sound included, before the new one is set up.
        yield return StopAnimationCoroutine();
        yield return new WaitUntil(() => this.play_state == play_state_enum.READY);

        SetBoneAnimsActive(true);

        // Reset so that a clip without an AudioStartTimes entry posts its sound at time 0.
        audio_start_time = 0;

        this.animation_name = animName;
        this._soundEvent = soundEvent;
        _currentAnimation = null;

        if (animName != null)
        {
            // Find Animation and setup
            for (int i = 0; i < this.Conversations.Length; ++i)
            {
                AnimationClip clip = this.Conversations[i];
                if (clip != null && clip.name == animName)
                {
                    _numEventsPerformed = 0;
                    this._currentAnimation = clip;
                    _animationTime = 0;

                    _currentAnimation.SampleAnimation(gameObject, 0);

                    play_state = play_state_enum.PRE_AUDIO;
                    if (AudioStartTimes != null && AudioStartTimes.Length > i)
                    {
                        audio_start_time = AudioStartTimes[i];
                    }

                    break;
                }
            }

            // With no matching clip, the sound is posted right away, and the state becomes
            // AUDIO_SYNC only when the duration callback arrives.
            if (_currentAnimation == null)
            {
                Syritro.Log.Info(Tag.Character, "No animation passed into PlayAnim.  Playing audio.");
                PlayAudioFunction();
            }
        }

        _finishedAction = _prepareAborted;
        _prepareAborted = null;
        StartPlayCouroutine = null;

        bool hasAnimation = (this._currentAnimation != null);
        // If neither a clip nor a sound is under way, the callback gets false right away.
        if (this._currentSoundEvId == 0 && !hasAnimation)
        {
            if (this._finishedAction != null)
            {
                this._finishedAction(false);
            }
            _finishedAction = null;
        }
    }

    private void PlayAudioFunction()
    {
        // Posts the event on the head bone when the Animator provides one, else on this
        // GameObject, and asks for duration, end-of-event and play-position callbacks.
        Animator animator = this.GetComponent<Animator>();
        var headBone = animator ? animator.GetBoneTransform(HumanBodyBones.Head) : null;
        var audioEmitter = headBone? headBone.gameObject: this.gameObject;
        this._currentSoundEvId = AkSoundEngine.PostEvent(this._soundEvent, audioEmitter,
            (uint)(AkCallbackType.AK_EnableGetSourcePlayPosition | AkCallbackType.AK_Duration | AkCallbackType.AK_EndOfEvent),
            (in_cookie, in_type, in_info) =>
            {
                // animation_name is read when the callback runs, not when the event is posted.
                OnSoundEvent(in_type, in_info, this.animation_name);
            }, null);
    }

    private void OnSoundEvent(AkCallbackType type, object in_info, string anim_name)
    {
        if (type == AkCallbackType.AK_Duration)
        {
            AkDurationCallbackInfo info = (AkDurationCallbackInfo) in_info;
            this._soundDuration = info.fDuration;

            // Start here and not in PlayAudioFunction Because it's perfectly possible for
            // PlayAudioFunction to be called before C++ sends the playhandle id back to us
            this._soundActive = true;

            bool hasAnimation = (this._currentAnimation != null);
            if (!hasAnimation)
            {
                // A sound-only playback enters AUDIO_SYNC here, since Update's PRE_AUDIO step
                // never runs for it.
                this.play_state = play_state_enum.AUDIO_SYNC;
            }
        }
        else if (type == AkCallbackType.AK_EndOfEvent)
        {
            // Clearing the id is what Update's AUDIO_SYNC branch waits for before moving to
            // POST_AUDIO.
            this._soundActive = false;
            this._currentSoundEvId = 0;
        }
    }

    /// <summary>
    /// Returns 22 names, one for each public pose field, in the order the fields are declared.
    /// </summary>
    private ArrayList GetBonePoseArrayList()
    {
        ArrayList boneAnimNames = new ArrayList();
        boneAnimNames.Add("facefx open");
        boneAnimNames.Add("facefx W");
        boneAnimNames.Add("facefx PBM");
        boneAnimNames.Add("facefx FV");
        boneAnimNames.Add("facefx ShCh");
        boneAnimNames.Add("facefx wide");
        boneAnimNames.Add("facefx tBack");
        boneAnimNames.Add("facefx tRoof");
        boneAnimNames.Add("facefx tTeeth");
        boneAnimNames.Add("facefx Eyebrow Raise");
        boneAnimNames.Add("facefx Blink");
        boneAnimNames.Add("facefx Squint");
        boneAnimNames.Add("facefx Head_Pitch_Pos");
        boneAnimNames.Add("facefx Head_Pitch_Neg");
        boneAnimNames.Add("facefx Head_Yaw_Pos");
        boneAnimNames.Add("facefx Head_Yaw_Neg");
        boneAnimNames.Add("facefx Head_Roll_Pos");
        boneAnimNames.Add("facefx Head_Roll_Neg");
        boneAnimNames.Add("facefx Eyes_Yaw_Neg");
        boneAnimNames.Add("facefx Eyes_Yaw_Pos");
        boneAnimNames.Add("facefx Eyes_Pitch_Pos");
        boneAnimNames.Add("facefx Eyes_Pitch_Neg");
        return boneAnimNames;
    }

    #endregion
}
