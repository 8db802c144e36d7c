/*
 * Drives one humanoid character's Animator for idle behaviour, conversation lines and scripted
 * movement, and adds a procedural head-and-eye look-at on top of the animation. Public setters
 * such as SetLookDirection, SetPostureIndex, SetAction and PlayConversationLine mostly record a
 * request or start a coroutine. Update then writes the emotion, movement and speed parameters, and
 * OnAnimatorIK on layer 0 resolves the look target and rotates the head and eye bones. Posture,
 * seating and gesture coroutines share one busy flag, so a new request waits or is dropped while
 * another is still playing. Interacting characters tell each other when they start or stop a line,
 * which feeds the Speaker look target and micro-expressions. Update and the IK pass do nothing
 * unless the activation state is Activated.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Syritro;
using System;

/// <summary>
/// Overrides IsTalking and PlayConversationLine from ConversationTarget, so conversation code can
/// start lines here and poll whether this character is still speaking.
/// </summary>
public class CharController : ConversationTarget
{
    /// <summary>
    /// Activated is the only state in which Update and OnAnimatorIK do any work. Because it is the
    /// first value, it is also the starting value of _activationState, so a first
    /// SetActivation(Activated) changes nothing.
    /// </summary>
    public enum ActivationState
    {
        Activated,
        Hidden,
        Deactivated,
    }

    /// <summary>
    /// The values None through Right index _directionVectors by their integer value, so that array
    /// must keep this order. Camera, Speaker, WorldObject and Listener are resolved to live
    /// positions in UpdateLookAtDest instead.
    /// </summary>
    public enum LookDirection
    {
        None,
        Forward,
        Down,
        DownLeft,
        DownRight,
        Up,
        UpLeft,
        UpRight,
        Camera,
        Left,
        Right,
        Speaker,
        WorldObject,
        Listener,
    }

    public bool IsFullyActive
    {
        get
        {
            return _activationState == ActivationState.Activated;
        }
    }

    public bool LookIKrunning
    {
        get
        {
            return _lookIkData.Running;
        }
    }

    /// <summary>
    /// Raised when SetAction stops a running action coroutine to start another one, and when a
    /// trajectory or an idle gesture finishes by itself.
    /// </summary>
    public System.Action OnActionEnded;
    public System.Action OnBlinkCb;

    /// <summary>
    /// Copied into _postureIndex in Awake. A value of -1 makes EnforceCurrentPosture skip forcing
    /// any posture state.
    /// </summary>
    [SerializeField] private int _defaultPosture;

    /// <summary>
    /// UpdateLookAtDest picks LookAtDirect for the directions in _directLookDirections and
    /// LookAtIdle for all others, each time the target changes, unless SetLookAtDef has set an
    /// override. Their curves shape how head and eyes ease toward a new target, and their
    /// BlinkProbability is the chance of a blink on a target switch. LookAtIdle must be assigned
    /// before Awake.
    /// </summary>
    public CharacterLookAtDef LookAtDirect;
    public CharacterLookAtDef LookAtIdle;

    /// <summary>
    /// Number of outstanding disable requests made through UseLookIKCounter; look IK stays allowed
    /// while it is zero or below.
    /// </summary>
    private int _useLookIKCounter = 0;

    /// <summary>
    /// Directions that aim at a person or at the camera, and so use LookAtDirect.
    /// </summary>
    LookDirection[] _directLookDirections = new[] { LookDirection.Camera, LookDirection.Speaker, LookDirection.Listener };

    private bool _useLookIK = true;
    private float _distFactor = 1f;
    /// <summary>
    /// Pitch, yaw and roll limits in degrees. UpdateLookIk adds them to the head's rest angles
    /// relative to its parent, so with a rest yaw of 0 the head turns at most 50 degrees either way
    /// and pitches between -40 and 15.
    /// </summary>
    private Vector3 _headConstraintsMin = new Vector3(-40, -50, -20);
    private Vector3 _headConstraintsMax = new Vector3(15, 50, 20);
    HumanBodyBones[] _eyes = new[] { HumanBodyBones.LeftEye, HumanBodyBones.RightEye };

    /// <summary>
    /// When set, it replaces the Direct/Idle choice on every look update until SetLookAtDef(null)
    /// clears it.
    /// </summary>
    private CharacterLookAtDef _LookAtDefOverride;

    private CharacterLookAtDef _currentLookAtDef;
    /// <summary>
    /// Rest rotations captured in Awake from whatever pose the bones hold then. UpdateLookIk
    /// measures every head offset and limit from them.
    /// </summary>
    private Quaternion _origHeadParentPose;
    private Quaternion _origHeadAbsPose;
    private Quaternion _origEyeAbsPose;
    private Quaternion _origHeadPose;
    /// <summary>
    /// Cosine between the old and the new look direction. It is recomputed once per target change
    /// and turned into _distFactor, which sets the blend speed.
    /// </summary>
    private float _targetDotProd;
    /// <summary>
    /// Set whenever the resolved look target may have moved to another object or mode.
    /// UpdateLookAtDest uses it to restart the blend and to pick a look definition, and
    /// UpdateLookIk clears it after measuring the turn angle.
    /// </summary>
    private bool _targetDirty;
    /// <summary>
    /// Coroutine of the last SetSeated request, kept so that a forced SetSeated can stop it.
    /// </summary>
    private Coroutine _currentAnimAction = null;

    /// <summary>
    /// Rebuilt by EvaluateAnimatorSupport from the states the current controller contains. The
    /// random pickers filter against these lists, so they only offer postures and gestures that
    /// have a state.
    /// </summary>
    List<CharacterBehaviorParam.Posture> _validPostures = new List<CharacterBehaviorParam.Posture>();
    List<CharacterBehaviorParam.GesturePosture> _validGestures = new List<CharacterBehaviorParam.GesturePosture>();

    /// <summary>
    /// Hysteresis flag for the horizontal in-view test in UpdateLookAtDest; look IK is only active
    /// while it is true.
    /// </summary>
    private bool _targetInView;

    private ActivationState _activationState;

    private float _headIkBlendspeed = 0.2f;
    private float _headIkBlendspeedMultiplier = 1f;
    private float _eyeIkTurnspeed = 15f;
    /// <summary>
    /// Multiplies how fast both the head blend and the eye blend advance in UpdateLookIk; a value
    /// of 2 halves the time a turn takes.
    /// </summary>
    private float _headIkTurnspeed = 1f;

    /// <summary>
    /// Culling mode read in EvaluateAnimatorSupport. It is put back when the last conversation line
    /// ends, because lines force AlwaysAnimate.
    /// </summary>
    private AnimatorCullingMode _baseCullingMode = AnimatorCullingMode.CullUpdateTransforms;

    [SerializeField]
    private Collider _baseCollider;

    /// <summary>
    /// Head and eye blend state. UpdateLookAtDest writes its targets and activation, and
    /// UpdateLookIk advances its progress and turns it into bone rotations.
    /// </summary>
    LookIkData _lookIkData = new LookIkData();

    /// <summary>
    /// Entries 0 and 1 are read as the two eyes, for positions and for the eye rest pose, so
    /// GetEyePosition needs at least two entries.
    /// </summary>
    [SerializeField]
    private Transform[] _eyeBones;
    public Transform HeadBone;
    public Transform HeadParentBone;
    public Transform RootBone;
    /// <summary>
    /// Its world rotation is reset to identity both in the IK pass and in LateUpdate, so whatever
    /// hangs under it keeps a fixed orientation however the character turns.
    /// </summary>
    public Transform ShadowBone;

    Transform _lookAtTarget;
    LookDirection _currentLookDirection = LookDirection.None;

    private float _updateDelta;
    private bool _updateIk = false;
    private IActor[] _conversationActors;

    /// <summary>
    /// _emotionAmount is the requested weight of the current emotion. _currentEmotionAmount follows
    /// it smoothly in Update before it is sent to the Animator.
    /// </summary>
    float _emotionAmount = 1f;
    float _currentEmotionAmount = 1f;

    /// <summary>
    /// _lookIKFidelity is the requested mix between the animated head pose and the rest-based pose.
    /// _currentFidelity moves toward it at 2 per second in UpdateLookAtDest, so a change from 0 to
    /// 1 takes half a second.
    /// </summary>
    float _lookIKFidelity = 0;
    float _currentFidelity = 0;

    [SerializeField]
    private Renderer[] _renderers;

    /// <summary>
    /// _hasEmotions is true only when the controller has a parameter named Emotion_X for every
    /// emotion except None. _emotionsRunning keeps Update writing those parameters until all of
    /// them have decayed.
    /// </summary>
    bool _hasEmotions = false;
    bool _emotionsRunning;

    /// <summary>
    /// Index of the HeadGestures layer, or -1 when the controller has none; -1 turns off every head
    /// gesture request.
    /// </summary>
    int _headGestureLayer = -1;

    /// <summary>
    /// Object held in each hand, either a spawned prefab instance or a registered attachment.
    /// </summary>
    GameObject _handInstanceLeft;
    GameObject _handInstanceRight;

    public Transform PropBoneLeft;
    public Transform PropBoneRight;

    CharacterAttachment _attachments;

    /// <summary>
    /// Characters told when this one starts or stops a line or triggers a micro-expression, and
    /// searched by name by SetCurrentListener. Awake adds the serialized array as it is, while
    /// AddInteractionCharacter skips characters already in the list.
    /// </summary>
    List<CharController> allInteractingCharacters = new List<CharController>();
    /// <summary>
    /// Other characters currently speaking, with one entry per started line; the first entry is the
    /// Speaker look target.
    /// </summary>
    List<CharController> _listenToCharacters = new List<CharController>();

    [SerializeField]
    CharController[] InteractingCharacters;

    /// <summary>
    /// A set _currentListener takes precedence over _playerListener. With neither, the Listener
    /// look direction switches look IK off.
    /// </summary>
    CharController _currentListener = null;
    bool _playerListener = false;

    // Defined positions to place UI
    public Transform[] DefinedUIPositions;

    // The actor UI, part of the conversationActor
    ConversationActorUI _actorUI;

    /// <summary>
    /// Animator parameter names indexed by emotion value. Entry 0, for None, stays null, which is
    /// why Update starts at index 1.
    /// </summary>
    string[] _emotionNames;

    public Transform JawBone;
    private Coroutine _actionCoroutine;
    private Animator _animator;
    private bool _hasMovementSupport = false;
    private bool _hasPostureSupport = false;
    /// <summary>
    /// When true, the Animator's sideways root motion is added to the spline position while a
    /// trajectory is followed.
    /// </summary>
    private bool _speedFromAnimator = false;
    private float _movementScale = 1f;
    /// <summary>
    /// _movementSpeed and _turnAmount are the values Update feeds to the MovementSpeed and Turn
    /// parameters; IsMoving reads _movementSpeed.
    /// </summary>
    private float _movementSpeed = 0;
    private float _turnAmount = 0;

    /// <summary>
    /// Top speed of a MoveToTargetAction, chosen by its Walk flag, and the value the ease ramps
    /// climb to.
    /// </summary>
    public float WalkVelocity = 1f;
    public float RunVelocity = 2.5f;

    [System.NonSerialized]
    private Camera _mainCamera;
    private Quaternion _movementRotation;
    private Coroutine _blinkActiveCR = null;
    private Coroutine _blinkingCR = null;

    /// <summary>
    /// Snapshot of one Animator parameter taken by PrepareTimeLine. Only the field matching the
    /// type is filled, so trigger parameters keep no value.
    /// </summary>
    class AnimParamStore
    {
        public string name = string.Empty;
        public AnimatorControllerParameterType type;
        public float defaultFloat;
        public int defaultInt;
        public bool defaultBool;
    }
    /// <summary>
    /// Layer states, parameter values and controller saved across a period in which the Animator
    /// runs without its controller; see PrepareTimeLine, DeactivateAnimatorController and
    /// RestoreAnimatorController.
    /// </summary>
    private AnimatorStateInfo[] _preTimeLineStates;
    private AnimParamStore[] _preTimeLineParams;
    private RuntimeAnimatorController _preTimeLineController;
    public CharacterBehaviorParam BehaviorParams = null;
    private Coroutine _microExpressionCoroutine = null;

    private ConversationEmotion _currentEmotion = ConversationEmotion.None;

    /// <summary>
    /// Face animation names are this prefix, an underscore and the line id.
    /// PlayFullBodyLineAnimation strips the prefix length plus one character to get the id back.
    /// </summary>
    const string faceFxNamePrefix = "Default";

    private CharacterFaceFx _faceFx = null;
    private CharacterBehaviour _behaviour = null;

    public Action<ConversationEmotion> OnEmotionChanged;

    /// <summary>
    /// Num is a count rather than an emotion and sizes _emotionNames. Emotions are enabled only
    /// when every value from Happy to Scared has a matching Emotion_ parameter.
    /// </summary>
    public enum ConversationEmotion
    {
        None,
        Happy,
        Sad,
        Angry,
        Cheeky,
        Suspicious,
        Disgust,
        Scared,
        Num
    }


    private AnimationState _currentFacialAnimationState;
    /// <summary>
    /// Sampled by Update from _facialAnimationStartTime on, until SetFacialAnimation replaces or
    /// clears it.
    /// </summary>
    private AnimationClip _facialAnimation;
    private float _facialAnimationStartTime;

    /// <summary>
    /// Counts lines started but not yet ended. Overlapping lines therefore keep IsTalking true
    /// until the last one ends.
    /// </summary>
    private int _isTalkingCounter = 0;
    private bool _isListening = false;
    private bool _hidden = false;

    public enum BodyPosture
    {
        Standing,
        Seated,
    }

    /// <summary>
    /// Together these name the base-layer posture state; for example seated with index 2 is
    /// Seated_02.
    /// </summary>
    private bool _seated = false;
    private int _postureIndex = 0;
    public BodyPosture StartPosture;

    public enum CharacterActionType
    {
        None,
        MoveToTarget,
    }

    public class CharacterAction
    {
        public CharacterActionType Type;
        public CharacterAction()
        {
            Type = CharacterActionType.None;
        }
    }

    private CharacterAction currentAction;

    /// <summary>
    /// A walk or run along a spline. EaseInDist and EaseOutDist are distances along the path over
    /// which the speed ramps between 1 and the top speed.
    /// </summary>
    public class MoveToTargetAction : CharacterAction
    {
        public BezierSpline Trajectory;
        public Quaternion TargetOrientation;
        public bool UseTargetOrientation;
        public bool Walk;

        public float EaseInDist;
        public float EaseOutDist;

        public MoveToTargetAction(BezierSpline trajectory, bool walk, Quaternion targetOrientation, bool useTargetOrientation, float easeInDist = 0.2f, float easeOutDist = 0.2f)
        {
            Type = CharacterActionType.MoveToTarget;
            Trajectory = trajectory;
            TargetOrientation = targetOrientation;
            UseTargetOrientation = useTargetOrientation;
            Walk = walk;
            EaseInDist = easeInDist;
            EaseOutDist = easeOutDist;
        }
    }

    /// <summary>
    /// Bit flags. Inside this class only the Head bit is tested, in UpdateLookAtDest, where leaving
    /// it out pushes the fixed look directions further forward.
    /// </summary>
    [System.Flags]
    public enum LookIKPart
    {
        None =  0,
        Head =  1,
        Eyes =  2,
    };

    private LookIKPart _lookIKBodyPart = LookIKPart.Head | LookIKPart.Eyes;

    /// <summary>
    /// Last idle gesture and head gesture played, used so the same one is not picked twice in a
    /// row. A posture change sets them back to -1, so no gesture is excluded.
    /// </summary>
    private int _lastGestureIndex = -1;
    private int _lastHeadGestureIndex = -1;

    /// <summary>
    /// Toggles the GameObjects of the renderers, not this GameObject, so scripts and animation keep
    /// running while hidden. Setting the current value does nothing.
    /// </summary>
    public bool Hidden
    {
        get {  return _hidden; }
        set
        {
            if (value!=_hidden)
            {
                _hidden = value;

                foreach (Renderer r in Renderers)
                {
                    r.gameObject.SetActive(!_hidden);
                }
            }
        }
    }

    public Transform GetHeadBone()
    {
        return HeadBone;
    }

    /// <summary>
    /// Target weight of the current emotion; every finished line sets it back to 1.
    /// </summary>
    public float EmotionAmount
    {
        get
        {
            return _emotionAmount;
        }
        set
        {
            _emotionAmount = value;
        }
    }

    /// <summary>
    /// Set by the posture, seating and gesture coroutines for as long as they play. While it is
    /// true, SetAction, SetIdleGesture, SetIdleHeadGesture and SetPostureIndex return at once, and
    /// conversation lines and seat changes wait.
    /// </summary>
    public bool IsBehaviorBusy
    {
        get
        {
            return _isAnimationBusy;
        }
        private set
        {
            _isAnimationBusy = value;
        }
    }


    public int DefaultPostureIndex
    {
        get
        {
            return _defaultPosture;
        }
        set
        {
            _defaultPosture = value;
        }
    }


    /// <summary>
    /// At 0 the look is added on top of the animated head; at 1 it is applied to the rest pose and
    /// ignores head animation. Changes ease in at 2 per second.
    /// </summary>
    public float LookIKFidelity
    {
        get
        {
            return _lookIKFidelity;
        }
        set
        {
            _lookIKFidelity = value;
        }
    }

    public Renderer[] Renderers
    {
        get
        {
            return _renderers;
        }

        set
        {
            _renderers = value;
        }
    }

    public Collider BaseCollider
    {
        get
        {
            return _baseCollider;
        }

        set
        {
            _baseCollider = value;
        }
    }

    public bool UseLookIK
    {
        get { return _useLookIK; }
        set { _useLookIK = value; }
    }

    public Transform[] EyeBones
    {
        get
        {
            return _eyeBones;
        }

        set
        {
            _eyeBones = value;
        }
    }

    /// <summary>
    /// Alias of RunVelocity.
    /// </summary>
    public float CurrentRunVelocity
    {
        get
        {
            return RunVelocity;
        }
        set
        {
            RunVelocity = value;
        }
    }

    /// <summary>
    /// Empty when no behaviour parameters are assigned.
    /// </summary>
    public string CharacterName
    {
        get
        {
            if(!BehaviorParams)
            {
                return string.Empty;
            }
            return BehaviorParams.CharacterName;
        }
    }

    /// <summary>
    /// Setting false adds a disable request and setting true removes one, so the getter is true
    /// only once every disable has been matched. For example, two false sets give 2; one true set
    /// leaves 1, and look IK stays off.
    /// </summary>
    public bool UseLookIKCounter
    {
        get
        {
            return _useLookIKCounter <= 0;
        }
        set
        {
            if (!value)
            {
                _useLookIKCounter++;
            }
            else
            {
                _useLookIKCounter--;
            }
        }
    }

    /// <summary>
    /// Update also uses this as the Animator playback speed.
    /// </summary>
    public float MovementScale
    {
        get
        {
            return _movementScale;
        }
        set
        {
            _movementScale = value;
        }
    }

    // Behavior Related 

    public bool IsMoving
    {
        get
        {
            return _movementSpeed > 0.01f;
        }
    }

    public bool IsSeated
    {
        get
        {
            return _seated;
        }
    }

    public int PostureIndex
    {
        get
        {
            return _postureIndex;
        }
    }

    public LookIKPart CurrentLookIKPart
    {
        get
        {
            return _lookIKBodyPart;
        }
    }

    public override bool IsTalking
    {
        get
        {
            return _isTalkingCounter > 0;
        }
    }


    /// <summary>
    /// True when at least one IActor on this object reports InConversation while this character is
    /// not speaking itself. It stays false until Start or SetConversationActors supplies the
    /// actors.
    /// </summary>
    public bool IsInConversation
    {
        get
        {
            bool result = false;
            if (_conversationActors != null)
            {
                foreach (IActor actor in _conversationActors)
                {
                    result |= actor != null && actor.InConversation;
                }
            }
            return result && !IsTalking;
        }
    }

    /// <summary>
    /// True while any other interacting character is speaking a line, or while _isVoiceRec is set.
    /// </summary>
    public bool IsListening
    {
        get
        {
            return _isVoiceRec || _listenToCharacters.Count > 0;
        }
    }

    public CharacterBehaviorParam BehaviorParameters
    {
        get
        {
            return BehaviorParams;
        }
        set
        {
            BehaviorParams = value;
        }
    }

    /// <summary>
    /// Moves the actor UI to one of DefinedUIPositions. An index past the end is ignored, and
    /// nothing happens before Start has found the UI.
    /// </summary>
    public void SetConversationUIPosition(int index)
    {
        if(_actorUI != null)
        {
            if(index < DefinedUIPositions.Length)
            {
                _actorUI.transform.position = DefinedUIPositions[index].position;
                _actorUI.transform.rotation = DefinedUIPositions[index].rotation;
            }
        }
    }

    public void SetConversationActors(IActor[] actors)
    {
        _conversationActors = actors;
    }

    /// <summary>
    /// Acts only on a change of state. Activated turns the GameObject on and calls
    /// PauseBehavior(true). Deactivated also keeps it on but calls PauseBehavior(false), and Hidden
    /// turns it off, also with false. A Deactivated character stays in the scene, but the
    /// IsFullyActive checks stop its look IK, emotions, movement and speed updates. Going from
    /// Hidden back to active re-enables the object, which runs OnEnable again.
    /// </summary>
    public void SetActivation(ActivationState state)
    {
        if (state != _activationState)
        {

            if (state == ActivationState.Activated)
            {
                gameObject.SetActive(true);

                if(_behaviour)
                {
                    _behaviour.PauseBehavior(true);
                }
            }

            if (state == ActivationState.Deactivated)
            {
                gameObject.SetActive(true);

                if (_behaviour)
                {
                    _behaviour.PauseBehavior(false);
                }
            }

            if (state == ActivationState.Hidden)
            {
                gameObject.SetActive(false);

                if (_behaviour)
                {
                    _behaviour.PauseBehavior(false);
                }
            }

            _activationState = state;           
        }
    }

    /// <summary>
    /// Records every layer's current state and every Bool, Int and Float parameter value.
    /// RestoreAnimatorController loops over these records, so this must run before it.
    /// </summary>
    public void PrepareTimeLine()
    {
        int layerCount = _animator.layerCount;
        _preTimeLineStates = new AnimatorStateInfo[layerCount];
        for (int i = 0; i < layerCount; i++)
        {
            _preTimeLineStates[i] = _animator.GetCurrentAnimatorStateInfo(i);
        }

        int parameterCount = _animator.parameters.Length;
        _preTimeLineParams = new AnimParamStore[parameterCount];
        for (int i = 0; i < parameterCount; i++)
        {
            AnimatorControllerParameter p = _animator.parameters[i];
            AnimParamStore store = new AnimParamStore();
            store.name = p.name;
            store.type = p.type;
            if (p.type == AnimatorControllerParameterType.Bool)
            {
                store.defaultBool = _animator.GetBool(p.name);
            }
            if (p.type == AnimatorControllerParameterType.Int)
            {
                store.defaultInt = _animator.GetInteger(p.name);
            }
            if (p.type == AnimatorControllerParameterType.Float)
            {
                store.defaultFloat = _animator.GetFloat(p.name);
            }
            _preTimeLineParams[i] = store;
        }
    }

    /// <summary>
    /// Turns the base collider on or off; without a collider it has no effect.
    /// </summary>
    public void EnableDialog(bool enable)
    {
        if(_baseCollider)
        {
            _baseCollider.enabled = enable;
        }
    }

    /// <summary>
    /// Recomputes the look destination and snaps the current head and eye targets onto it. After a
    /// controller swap or reset, the look therefore starts at its goal instead of blending from an
    /// old target.
    /// </summary>
    void ForceUpdateLookIK()
    {
        UpdateLookAtDest();
        _lookIkData.ResetCurrent();
    }

    /// <summary>
    /// Rebind resets the Animator to the new controller's defaults. The busy flag is cleared so
    /// that new behaviour requests are accepted right after the swap.
    /// </summary>
    public void SetAnimatorController(RuntimeAnimatorController animcontroller)
    {
        _animator.runtimeAnimatorController = animcontroller;
        _animator.Rebind();
        _isAnimationBusy = false;
        ForceUpdateLookIK();
    }


    /// <summary>
    /// Keeps the current controller for RestoreAnimatorController and leaves the Animator with no
    /// controller.
    /// </summary>
    public void DeactivateAnimatorController()
    {
        _preTimeLineController = _animator.runtimeAnimatorController;
        _animator.runtimeAnimatorController = null;
    }

    /// <summary>
    /// Reassigns the saved controller and rebinds it, which resets its runtime values. The saved
    /// parameters are then written back, and each layer is replayed from its stored state hash at
    /// its stored normalized time; for example, a layer halfway through its clip resumes at 0.5.
    /// </summary>
    public void RestoreAnimatorController()
    {
        _animator.runtimeAnimatorController = _preTimeLineController;
        _animator.Rebind();

        foreach (AnimParamStore store in _preTimeLineParams)
        {
            if (store.name == "PostureIndex")
            {
                Debug.LogFormat("Set Posture index {0}", store.defaultInt);
            }

            if (store.type == AnimatorControllerParameterType.Bool)
            {
                _animator.SetBool(store.name, store.defaultBool);
            }
            if (store.type == AnimatorControllerParameterType.Int)
            {
                _animator.SetInteger(store.name, store.defaultInt);
            }
            if (store.type == AnimatorControllerParameterType.Float)
            {
                _animator.SetFloat(store.name, store.defaultFloat);
            }
        }
        // Restore state of layers
        for (int i = 0; i < _preTimeLineStates.Length; i++)
        {
            _animator.Play(_preTimeLineStates[i].fullPathHash, i, _preTimeLineStates[i].normalizedTime);
        }
        ForceUpdateLookIK();
    }

    /// <summary>
    /// Waits for App.IsReady before caching the camera, the actor components and the conversation
    /// UI. Until then IsInConversation sees no actors unless SetConversationActors supplied them,
    /// and the actor UI is unset.
    /// </summary>
    IEnumerator Start()
    {
        yield return App.IsReady();
        _mainCamera = Camera.main;

        _conversationActors = GetComponents<IActor>();
        ConversationActor convActor = GetComponent<ConversationActor>();
        if (convActor != null)
        {
            _actorUI = convActor.ActorUI;
        }
    }

    // Run this method each time an animator controller is changed, ie on start or when activated/deactivated
    public void EvaluateAnimatorSupport()
    {
        if (_animator != null)
        {
            // Each evaluation starts from no posture support; it is set below only if a
            // PostureIndex parameter exists.
            _hasPostureSupport = false;

            _baseCullingMode = _animator.cullingMode;
            AnimatorControllerParameter[] parameters = _animator.parameters;
            
            string[] supportedParameters = new string[]{ "MovementSpeed", "Turn", "IsMoving" };
            bool[] parameterFound = new bool[3];

            foreach (AnimatorControllerParameter parameter in parameters)
            {
                for (int i = 0; i < supportedParameters.Length; i++)
                {
                    if (parameter.name == supportedParameters[i])
                    {
                        parameterFound[i] = true;
                    }

                    // PostureIndex enables SetPostureIndex, EnforcePostureIndex and
                    // EnforceCurrentPosture.
                    if(parameter.name == "PostureIndex")
                    {
                        _hasPostureSupport = true;
                    }
                }
            }
            // Movement support needs all three of MovementSpeed, Turn and IsMoving; a single
            // missing one stops every movement write in Update.
            _hasMovementSupport = true;

            foreach (bool found in parameterFound)
            {
                _hasMovementSupport &= found;
            }

            List<string> parameterNames = new List<string>();
            for (int i = 0; i < parameters.Length; i++)
            {
                parameterNames.Add(parameters[i].name);
            }

            // Emotions start enabled and are turned off by the first Emotion_ name missing from
            // the parameters.
            _hasEmotions = true;
            _emotionNames = new string[(int)ConversationEmotion.Num];
            for (int i = 0; i < _emotionNames.Length; i++)
            {
                var emotion = (ConversationEmotion)i;

                if (emotion != ConversationEmotion.None)
                {
                    string parameterName = string.Format("Emotion_{0}", emotion);
                    _emotionNames[i] = parameterName;

                   
                    _hasEmotions &= parameterNames.Contains(parameterName);
                }
               
            }

            // Setup gestures and postures
            _validPostures.Clear();
            _validGestures.Clear();
            
            // Postures and gestures are probed under the current seated flag, so both lists
            // describe either the standing or the seated states until the next evaluation. Each
            // entry gets probability 1.
            int postureMax = GetLastAvailablePostureIndex();
            for (int j = 0; j <= postureMax; j++)
            {
                CharacterBehaviorParam.Posture posture = new CharacterBehaviorParam.Posture();
                posture.PostureIndex = j;
                posture.Probability = 1f;
                _validPostures.Add(posture);

                int gestureMax = GetLastAvailableIdleGestureIndex(j);
                for (int i = 0; i <= gestureMax; i++)
                {
                    CharacterBehaviorParam.GesturePosture gesture = new CharacterBehaviorParam.GesturePosture();
                    gesture.PostureIndex = j;
                    gesture.GestureIndex = i;
                    gesture.Probability = 1f;
                    _validGestures.Add(gesture);
                }
            }


        }
      

    }

    /// <summary>
    /// With dualDependency the other character also registers this one. It passes false, so the
    /// call stops after one round trip.
    /// </summary>
    public void AddInteractionCharacter(CharController character,bool dualDependency)
    {
        if(!character)
        {
            return;
        }

        if(allInteractingCharacters.Exists((x)=> { return character == x;}) == false)
        {
            allInteractingCharacters.Add(character);
        }

        if(dualDependency)
        {
            character.AddInteractionCharacter(this,false);
        }


    }

    /// <summary>
    /// Midpoint of the two eye bones.
    /// </summary>
    public Vector3 GetAvarageEyePosition()
    {
        Vector3 left = Vector3.zero;
        Vector3 right = Vector3.zero;
        GetEyePosition(out left,out right);
        return (left+right)*0.5f;
    }

    /// <summary>
    /// Reads eye bones 0 and 1, so two eye bones are required.
    /// </summary>
    public void GetEyePosition(out Vector3 left , out Vector3 right)
    {
        left = _eyeBones[0].position;
        right = _eyeBones[1].position;
    }

    /// <summary>
    /// Does nothing on a component that starts disabled. LookAtIdle must be set. When RootBone and
    /// HeadBone are set, HeadParentBone and the first eye bone are also read here.
    /// </summary>
    void Awake()
    {
        if (!enabled)
        {
            return;
        }

        _currentLookAtDef = LookAtIdle;
        _lookIkData.Head.SetMovement(_currentLookAtDef.HeadMovement);
        _lookIkData.Eye.SetMovement(_currentLookAtDef.EyeMovement);

        _animator = GetComponent<Animator>();

        if (!_animator)
        {
            Log.Error(Tag.Character, "Failed to find animator for character {0}", this.gameObject.name);
        }

        _headGestureLayer = _animator.GetLayerIndex("HeadGestures");
        _mainCamera = Camera.main;
        _attachments = GetComponent<CharacterAttachment>();
        _faceFx = GetComponent<CharacterFaceFx>();
        _behaviour = GetComponent<CharacterBehaviour>();

        

        if (RootBone && HeadBone)
        {
            // Store initial head pose

            Vector3 rootForward = RootBone.forward;
            rootForward.y = 0;
            rootForward.Normalize();

            // The first look target lies 2 units ahead of the head along the character's flattened
            // forward, so the first blend starts from a neutral gaze.
            _lookIkData.Init(HeadBone.position + rootForward * 2f);

            _origHeadParentPose = HeadParentBone.localRotation;
            _origHeadAbsPose = HeadBone.localRotation;
            // The rest head rotation relative to its parent is the base for the head angle limits
            // in UpdateLookIk.
            _origHeadPose = Quaternion.Inverse(HeadParentBone.localRotation) * HeadBone.localRotation;
            // Eye rest rotation expressed relative to the character's rotation.
            _origEyeAbsPose = Quaternion.Inverse(transform.rotation)* _eyeBones[0].rotation;
        }

        if (_faceFx)
        {
            _faceFx.OnBlink += OnBlink;
        }

        ResetAction();


        // Serialized partners are added without the duplicate check of AddInteractionCharacter and
        // without linking back to this character.
        allInteractingCharacters.AddRange(InteractingCharacters);

        _seated = StartPosture == BodyPosture.Seated;
        _postureIndex = _defaultPosture;

    }

    /// <summary>
    /// Runs on every enable, because the controller or graph may have changed while disabled. Any
    /// running action coroutine is stopped and the busy flag cleared so behaviours are not blocked;
    /// a blink cut off by the disable is dropped and gives back blink control, so Blink works again.
    /// </summary>
    void OnEnable()
    {
        // EnforceCurrentPosture relies on the posture support flag that EvaluateAnimatorSupport
        // has just set, so this order matters.
        EvaluateAnimatorSupport();
        EnforceCurrentPosture();
        _isAnimationBusy = false;

        if (_actionCoroutine != null)
            StopCoroutine(_actionCoroutine);

        if (_blinkingCR!=null)
        {
            StopCoroutine(_blinkingCR);
            _blinkingCR = null;
            if (_faceFx)
            {
                _faceFx.ManualActivation = false;
            }
        }
   
    }
    /// <summary>
    /// Sets the posture parameters and jumps straight to the posture state with no transition. A
    /// missing state only logs a warning and leaves the parameters set.
    /// </summary>
    void EnforceCurrentPosture()
    {
        if(_postureIndex ==-1)
        {
            return;
        }

        if (!_hasPostureSupport)
        {
            return;
        }
        string stateName = GetCurrentPostureState();
        _animator.SetInteger("PostureIndex", _postureIndex);
        _animator.SetBool("Seated", _seated);

        if (!_animator.HasState(0, Animator.StringToHash(stateName)) )
        {
            Log.Warn(Tag.Character, "State doesnt exist in graph {0} for character {1}", stateName, gameObject.name);
        }
        else
        {
            _animator.Play(stateName);
        }
       

    }


    public void SetSpeedFromAnimator(bool active)
    {
        _speedFromAnimator = active;
    }



    /// <summary>
    /// Ignored while a blink is still running. Speed is blink amount per second, so the default
    /// speed 10 with amount 1 closes the eyes in about 0.1 s and opens them in about the same time.
    /// </summary>
    public void Blink(float speed = 10, float amount =1f)
    {
        if(_blinkingCR!=null)
        {
            return;
        }

        _blinkingCR = StartCoroutine(PerformBlink(speed,amount));
        
    }

    /// <summary>
    /// Raises the face component's blink value to amount, then lowers it back toward 0, with manual
    /// activation on in between. The last frame's step can overshoot either end. Without the face
    /// component it just ends and frees the blink slot.
    /// </summary>
    IEnumerator PerformBlink(float speed,float amount = 1f)
    {
        if(_faceFx)
        {
            _faceFx.ManualActivation = true;
          
            while (_faceFx.Blink < amount)
            {
                _faceFx.Blink += Time.deltaTime * speed;
                yield return null;
            }

            while (_faceFx.Blink > 0)
            {
                _faceFx.Blink -= Time.deltaTime * speed;
                yield return null;
            }
            _faceFx.ManualActivation = false;
        }
        _blinkingCR = null;

        yield break;
    }

    void OnBlink()
    {
        if(OnBlinkCb!=null)
        {
            OnBlinkCb();
        }
    }


    /// <summary>
    /// None maps to facefx_loop_anim, and any other emotion to Emotion_ plus its enum name, for
    /// example Emotion_Happy.
    /// </summary>
    string GetAnimStateName(ConversationEmotion emotion)
    {
        if(emotion==ConversationEmotion.None)
        {
            return "facefx_loop_anim";
        }else
        {
            return "Emotion_" + emotion.ToString();
        }
    }

    IEnumerator PrepareAnimationAction(IEnumerator routine)
    {
        yield return new WaitUntil(() => !IsBehaviorBusy);
    }

    /// <summary>
    /// Waits until the character is no longer busy, then holds the busy flag until layer 0 reaches
    /// the posture state for the new seating. If that state is missing it only logs a warning and
    /// releases the flag at once.
    /// </summary>
    IEnumerator PerformSetSeated(bool seated)
    {
        yield return new WaitUntil(() => !IsBehaviorBusy);

        IsBehaviorBusy = true;
        _seated = seated;
        _animator.SetBool("Seated", _seated);

        string stateName = GetCurrentPostureState();

        if (!_animator.HasState(0, Animator.StringToHash(stateName)))
        {
            Log.Warn(Tag.Character, "State doesnt exist in graph {0}", stateName);
        }
        else
        {
            yield return new WaitUntil(() => { return _animator.GetCurrentAnimatorStateInfo(0).IsName(stateName); });
        }

        IsBehaviorBusy = false;
    }

    /// <summary>
    /// Refused when not fully active unless forced. A forced call with a stored SetSeated coroutine
    /// stops it, resets the posture index to 0, jumps to the new posture state and clears the busy
    /// flag. Every other call queues the change through PerformSetSeated.
    /// </summary>
    public void SetSeated(bool seated, bool forceSet = false)
    {
        if (!IsFullyActive && !forceSet)
        {
            return;
        }

        if (forceSet && _currentAnimAction != null)
        {
            StopCoroutine(_currentAnimAction);
            _seated = seated;
            _postureIndex = 0;

            string stateName = GetCurrentPostureState();
            _animator.SetBool("Seated", _seated);

            if (!_animator.HasState(0, Animator.StringToHash(stateName)))
            {
                Log.Warn(Tag.Character, "State doesnt exist in graph {0}", stateName);
            }
            else
            {
                _animator.Play(stateName);
            }

            IsBehaviorBusy = false;
        }
        else
        {
            _currentAnimAction = StartCoroutine(PerformSetSeated(seated));
        }
    }

    /// <summary>
    /// Refused without posture support, when not fully active, or while busy. An index above the
    /// last existing posture state, or equal to the current one, is ignored.
    /// </summary>
    public void SetPostureIndex(int index)
    {
        if (!_hasPostureSupport)
        {
            return;
        }

        if (!IsFullyActive)
        {
            return;
        }

        if (IsBehaviorBusy)
        {
            return;
        }

        if (index <= GetLastAvailablePostureIndex() && index != _postureIndex)
        {
            StartCoroutine(PerformPostureChange(index));
        }
    }

    /// <summary>
    /// Only updates the index and the parameter and leaves the Animator to transition by itself. It
    /// makes no busy, support or activation checks.
    /// </summary>
    public void EnforcePostureIndex2(int index)
    {
        if (index <= GetLastAvailablePostureIndex() && index != _postureIndex)
        {
            _postureIndex = index;
            _animator.SetInteger("PostureIndex", index);
        }
    }

    /// <summary>
    /// Jumps straight to the posture state instead of waiting for it as PerformPostureChange does,
    /// and forgets the last gestures so any gesture may follow. Unlike SetPostureIndex it accepts
    /// any index and does not require full activation.
    /// </summary>
    public void EnforcePostureIndex(int index)
    {
        if (!_hasPostureSupport)
        {
            return;
        }

        if (IsBehaviorBusy)
        {
            return;
        }

        _postureIndex = index;
        _animator.SetInteger("PostureIndex", index);

        if (_animator)
        {
            string stateName = GetPostureState(index);

            if (!_animator.HasState(0, Animator.StringToHash(stateName)))
            {
                Log.Warn(Tag.Character, "State doesnt exist in graph {0} animator controller {1}", stateName, _animator.runtimeAnimatorController ? _animator.runtimeAnimatorController.name : "none");
            }
            else
            {
                _animator.Play(stateName);
                _lastGestureIndex = -1;
                _lastHeadGestureIndex = -1;
            }
        }
    }

    // Conversation related

    public void SetConversationAnimation(int index)
    {
        _animator.SetInteger("ConverstationIndex", index);
        _animator.SetBool("Conversation", true);
    }

    public bool HasFaceFxLine(string lineID)
    {
        return false;
    }

    /// <summary>
    /// Only a change of emotion restarts the per-frame emotion blending and raises
    /// OnEmotionChanged.
    /// </summary>
    public void SetEmotion(ConversationEmotion emotion = ConversationEmotion.None)
    {
        if (emotion != _currentEmotion)
        {
            _currentEmotion = emotion;
            _emotionsRunning = true;

            if(OnEmotionChanged!=null)
            {
                OnEmotionChanged(_currentEmotion);
            }
        }
    }

    /// <summary>
    /// Completion handler given to the face component by PerformPlayConversationLine. It undoes the
    /// start: one fewer line, emotion weight back to 1, body back to the posture state. Then it
    /// passes the aborted flag to the caller's callback and tells the partners this character
    /// stopped.
    /// </summary>
    public void OnFacialLineAnimationEnded(string LineID, bool aborted, System.Action<bool> cbOnFinished)
    {
        _isTalkingCounter--;
        _emotionAmount = 1.0f;
        string postureState = GetCurrentPostureState();

        // Full-body lines had crossfaded layer 0 away from the posture, so the posture is brought
        // back and the Emotions layer faded in again. Other lines return to the posture only when
        // a base state named after the line exists.
        if(_faceFx.IsFBCAnimation("Default_"+LineID))
        {
            _animator.CrossFade(postureState, 0.1f, 0);
            StartCoroutine(FadeEmotion(1f));
        }else
        {
            if (_animator.HasState(0, Animator.StringToHash(LineID)))
            {
                _animator.CrossFade(postureState, 0.2f, 0);
            }
        }
        
        

        if (cbOnFinished != null)
        {
            cbOnFinished(aborted);
        }

        foreach (CharController c in allInteractingCharacters)
        {
            c.OnOtherCharacterStopSpeak(this);
        }

        // Culling returns to the controller's mode only when no line is still playing. For
        // example, with two lines started, the first one ending leaves AlwaysAnimate on.
        if(!IsTalking)
        {
            _animator.cullingMode = _baseCullingMode;
        }

    }

    public void StopConversationLine()
    {
        _faceFx.StopAnimation();
    }

    /// <summary>
    /// The index is padded to two digits: seated with index 3 gives Seated_03, standing with index
    /// 0 gives Stand_00.
    /// </summary>
    public string GetPostureState(int postureIndex)
    {

        string prefix = IsSeated ? "Seated" : "Stand";
        return string.Format("{0}_{1:00}", prefix, postureIndex);
    }

    public string GetCurrentPostureState()
    {
        return GetPostureState(_postureIndex);
    }

    /// <summary>
    /// Looks the animation up among the face's generic and event clips; a name that none has
    /// changes nothing.
    /// </summary>
    public void SetFacialAnimationString(string animationName, int layerIndex)
    {
        foreach (AnimationClip[] clips in new[] { _faceFx.GenericFaceAnimations, _faceFx.EventAnimations })
        {
            foreach (AnimationClip clip in clips)
            {
                if (clip != null && clip.name == animationName)
                {
                    SetFacialAnimation(clip, layerIndex);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// The face plays the clip from now, holding its last pose, until a null clip clears it. FaceFx
    /// is kept in manual activation meanwhile, so the sampled values reach the skin, and releasing
    /// it zeroes them.
    /// </summary>
    public void SetFacialAnimation(AnimationClip facialAnimation, int layerIndex)
    {
        _facialAnimation = facialAnimation;
        _facialAnimationStartTime = Time.time;
        _faceFx.ManualActivation = facialAnimation != null;
    }

    /// <summary>
    /// Moves the Emotions layer weight toward dest at 4 per second, for example from 1 to 0 in 0.25
    /// s. Because the weight is clamped, dest must lie within 0 to 1. Without that layer it ends at
    /// once.
    /// </summary>
    public IEnumerator FadeEmotion(float dest)
    {
        int index = _animator.GetLayerIndex("Emotions");
        if (index != -1)
        {
            float blend = _animator.GetLayerWeight(index);
            bool increasing = (dest > blend);

            while (Mathf.Abs(blend - dest) > 0.001f)
            {
                blend += increasing ? Time.deltaTime * 4f : -Time.deltaTime * 4f;
                blend = Mathf.Clamp01(blend);
                _animator.SetLayerWeight(index, blend);
                yield return null;
            }
        }


    }

    /// <summary>
    /// Waits until no posture or gesture holds the busy flag, then forces AlwaysAnimate so the line
    /// keeps animating off screen. The face animation is looked up as Default_ plus the line.
    /// </summary>
    public IEnumerator PerformPlayConversationLine(string line,System.Action<bool> cbOnFinished =null)
    {
        yield return new WaitUntil(() =>!IsBehaviorBusy );
        _animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;

        string animName = "Default_" + line;
        _isTalkingCounter++;

        // Full-body lines crossfade layer 0 into a state named after the line and fade the
        // Emotions layer out for the line's duration.
        if (_faceFx.IsFBCAnimation(animName))
        {
            _animator.CrossFade(line, 0.2f, 0);
            StartCoroutine(FadeEmotion(0f));
        }

        // Partners add this character to their speakers, which their Speaker look direction
        // follows.
        foreach(CharController c in allInteractingCharacters)
        {
            c.OnOtherCharacterStartSpeak(this);
        }


        // The end callback lowers the talking counter and notifies the partners, so IsTalking
        // clears only after every started line has ended through it. The second argument is the
        // line formatted through wwiseNamePrefixFormat.
        _faceFx.PlayAnimation(animName, string.Format(wwiseNamePrefixFormat, line), (bool aborted)=> { OnFacialLineAnimationEnded(line, aborted, cbOnFinished); } );


    }


    /// <summary>
    /// Always returns true; the line itself starts once the character is no longer busy.
    /// </summary>
    public override bool PlayConversationLine(string line, System.Action<bool> cbOnFinished = null)
    {
        if(IsBehaviorBusy)
        {
            
        }

        StartCoroutine(PerformPlayConversationLine(line, cbOnFinished));


        return true;
    }

    /// <summary>
    /// Each partner ignores the call if the trigger came from itself.
    /// </summary>
    public void TriggerMicroExpressionOnListeners(ReactionTrigger trigger)
    {
        foreach(CharController cc in allInteractingCharacters)
        {
            cc.OnOtherCharacterStartTriggerMicroExpression(this, trigger);
        }
    }

    // Plays the corresponding animation-state for the lines
    public void PlayFullBodyLineAnimation(float blendTime = 0.2f)
    {
        // Only face animations named Default_ plus an id map to a base state. For example,
        // Default_Greeting crossfades to Greeting when layer 0 has that state.
        string lineID = _faceFx.GetCurrentAnimation();
        if (lineID.StartsWith("Default_"))
        {
            // Prefix length plus one also skips the underscore.
            string animName = lineID.Substring(faceFxNamePrefix.Length+1);
            int nameHash = Animator.StringToHash(animName);

            if (_animator.HasState(0, nameHash))
            {
                _animator.CrossFade(nameHash, blendTime, 0);
            }
        }
    }

    #region Original
    /// <summary>
    /// Sets the action back to None, stops the movement speed, and makes the current rotation the
    /// facing target so Update stops turning the character.
    /// </summary>
    public void ResetAction()
    {
        SetAction(new CharacterAction());
        // SetAction ignores a busy character, but an ended action must not stay current.
        currentAction = new CharacterAction();
        _movementSpeed = 0;
        _movementRotation = transform.localRotation;
    }

    public Transform GetLookTarget()
    {
        return _lookAtTarget;
    }


    public float EyeLookSpeed
    {
        get
        {
            return _eyeIkTurnspeed;
        }
        set
        {
            _eyeIkTurnspeed = value;
        }
    }

    public float HeadLookSpeed
    {
        get
        {
            return _headIkTurnspeed;
        }
        set
        {
            _headIkTurnspeed = value;
        }
    }

    public LookDirection CurrentLookDirection
    {
        get
        {
            return _currentLookDirection;
        }
    }




    /// <summary>
    /// Falls back to looking at the player only when no character listener is set; an existing
    /// listener is kept.
    /// </summary>
    public void SetDefaultListener()
    {
        if (_currentListener == null)
        {
            _playerListener = true;
            if (_currentLookDirection == LookDirection.Listener)
            {
                _targetDirty = true;
            }
        }
    }

    /// <summary>
    /// "none" clears the listener, and "player" in any letter case means the camera. Any other name
    /// is compared case-insensitively with the partners' CharacterName, and a name with no match
    /// keeps the previous listener.
    /// </summary>
    public void SetCurrentListener(string actorName)
    {
        if(actorName == "none")
        {
            _currentListener = null;
            _playerListener = false;
        }
        else
        {
            if(actorName.ToLower() == "player")
            {
                _currentListener = null;
                _playerListener = true;
            }
            else
            {
                foreach (CharController c in allInteractingCharacters)
                {
                    if (c.BehaviorParameters != null && c.BehaviorParameters.CharacterName.ToLower() == actorName.ToLower())
                    {
                        _currentListener = c;
                        _playerListener = false;
                        break;
                    }
                }
            }

        }

        if (_currentLookDirection == LookDirection.Listener)
        {
            _targetDirty = true;
        }
    }

    /// <summary>
    /// Only a character in the partner list is taken; null or any other character keeps the old
    /// listener. The target is marked dirty either way.
    /// </summary>
    public void SetCurrentListener(CharController character)
    {
        foreach (CharController c in allInteractingCharacters)
        {
            if (character != null && c == character)
            {
                _currentListener = c;
                _playerListener = false;
                break;
            }
        }
        _targetDirty = true;
    }

    public void SetLookAtDef(CharacterLookAtDef def)
    {
        _LookAtDefOverride = def;
    }

    public void SetLookDirection(LookDirection direction)
    {
        if (direction != _currentLookDirection)
        {
            _currentLookDirection = direction;
            _targetDirty = true;
        }
    }

    /// <summary>
    /// Takes the flags as an int; for example 3 means Head and Eyes.
    /// </summary>
    public void SetLookIKBodyPart(int part)
    {
        _lookIKBodyPart = (LookIKPart)part;
    }

    /// <summary>
    /// Marks the target dirty only when WorldObject is the current direction; otherwise the new
    /// target is picked up when that direction is chosen.
    /// </summary>
    public void SetLookTarget(Transform target)
    {
        if (target != _lookAtTarget)
        {
            _lookAtTarget = target;
            if (_currentLookDirection == LookDirection.WorldObject)
            {
                _targetDirty = true;
            }
        }
    }

    /// <summary>
    /// True when no renderer is visible, which includes an empty array; false when the array is
    /// null.
    /// </summary>
    public bool IsCulled
    {
        get
        {
            if (_renderers == null)
            {
                return false;
            }

            bool anyVisible = false;

            foreach (Renderer r in _renderers)
            {
                anyVisible |= r.isVisible;
            }

            return !anyVisible;

        }
    }

    /// <summary>
    /// UpdateLookAtDest sets Active again every IK pass. The effect is that the next pass treats
    /// the look as newly activated and restarts the blend, from the rest forward if the previous
    /// blend had finished or stopped.
    /// </summary>
    public void ResetLookIK()
    {
        _lookIkData.Active = false;
    }

    /// <summary>
    /// New blend data has no targets or curves. ForceUpdateLookIK refills them through
    /// UpdateLookAtDest, which returns early without RootBone and HeadBone.
    /// </summary>
    public void ForceClearLookIK()
    {
        _currentLookDirection = LookDirection.None;
        _lookIkData = new LookIkData();
        ForceUpdateLookIK();
    }


    /// <summary>
    /// Fixed look directions in head space, indexed by LookDirection value. For example, DownLeft
    /// (-0.5, -0.3, 1) aims left and a little down. The Camera entry is never read, because Camera
    /// has its own branch.
    /// </summary>
    private readonly Vector3[] _directionVectors = new[]
    {
        Vector3.zero, //None
        Vector3.forward, // forward
        new Vector3(0, -0.2f, 1), // Down
        new Vector3(-0.5f, -0.3f, 1), // down left
        new Vector3(0.5f, -0.3f, 1) , // down right
         new Vector3(0, 0.3f, 1), // up
        new Vector3(-0.5f, 0.5f, 1), // up left
        new Vector3(0.5f, 0.5f, 1), // up right
          Vector3.forward, // camera
        new Vector3(-0.5f, 0, 1), // left
        new Vector3(0.5f, 0, 1), // right
        


    };

    /// <summary>
    /// A new trigger stops any micro-expression still running before starting its own.
    /// </summary>
    public void TriggerMicroExpression(ReactionTrigger trigger)
    {
        if(_microExpressionCoroutine!=null)
        {
            StopCoroutine(_microExpressionCoroutine);
        }
        _microExpressionCoroutine = StartCoroutine(PerformTriggerMicroExpression(trigger));
    }

    /// <summary>
    /// The last reaction whose trigger matches wins. Its emotion is held for 1.2 s and then the
    /// emotion current at the start is set again. A restarted run saves whatever emotion is current
    /// at that moment, which may be the one the stopped run had set.
    /// </summary>
    IEnumerator PerformTriggerMicroExpression(ReactionTrigger trigger)
    {
        if (BehaviorParams && BehaviorParams.TriggeredReactions != null)
        {

            ConversationEmotion emotion = ConversationEmotion.None;
            foreach (CharacterBehaviorParam.TriggeredReaction r in BehaviorParams.TriggeredReactions)
            {
                if (r.Trigger == trigger)
                {
                    emotion = r.Emotion;
                }
            }

            if (emotion != ConversationEmotion.None)
            {
                var storedEmotion = _currentEmotion;
                SetEmotion(emotion);
                yield return new WaitForSeconds(1.2f);
                SetEmotion(storedEmotion);

            }
        }

    }



    /// <summary>
    /// Unparents the held object, leaving it in the world where it is; the hand no longer holds it,
    /// so a later spawn in that hand leaves it there.
    /// </summary>
    public void DetachHandObject(bool RightHand)
    {
        if ((RightHand && !_handInstanceRight) || (!RightHand && !_handInstanceLeft))
        {
            return;
        }

        if (RightHand)
        {
            _handInstanceRight.transform.parent = null;
            _handInstanceRight = null;
        }
        else
        {
            _handInstanceLeft.transform.parent = null;
            _handInstanceLeft = null;
        }
    }

    /// <summary>
    /// Reparents an existing attachment under the chosen prop bone at zero offset and records it as
    /// that hand's object. Whatever the hand held before is neither released nor destroyed.
    /// </summary>
    public void AttachToHand(int objectIndex, bool RightHand)
    {
        if (_attachments)
        {
            Transform attachment = _attachments.GetAttachment(objectIndex);
            if (attachment)
            {
                attachment.parent = !RightHand ? PropBoneLeft.transform : PropBoneRight.transform;
                attachment.localPosition = Vector3.zero;
                attachment.localRotation = Quaternion.identity;
                if (RightHand)
                {
                    _handInstanceRight = attachment.gameObject;
                }
                else
                {
                    _handInstanceLeft = attachment.gameObject;
                }

            }
            
        }
    }

    /// <summary>
    /// Does nothing if the chosen hand has no prop bone. Otherwise the new prefab instance is
    /// parented to that bone.
    /// </summary>
    public void SpawnInHand(GameObject prefab,bool RightHand)
    {
        if ((RightHand && !PropBoneRight) || (!RightHand && !PropBoneLeft))
        {
            return;
        }

        if(RightHand && _handInstanceRight)
        {
            // A held object that is a registered attachment is not destroyed and stays parented to
            // the hand; only other objects are destroyed and forgotten.
            if(!_attachments || !_attachments.IsAttachment(_handInstanceRight.transform))
            {
                Destroy(_handInstanceRight);
                _handInstanceRight = null;
            }
        }

        if (!RightHand && _handInstanceLeft)
        {
            if (!_attachments || !_attachments.IsAttachment(_handInstanceLeft.transform))
            {
                Destroy(_handInstanceLeft);
                _handInstanceLeft = null;
            }
        }

        // A null prefab just empties the hand.
        if (!prefab)
        {
            return;
        }

        GameObject instance = Instantiate(prefab,RightHand?PropBoneRight.transform: PropBoneLeft.transform);

        if(RightHand)
        {
            _handInstanceRight = instance;
        }else
        {
            _handInstanceLeft = instance;
        }


    }

    public void DeactivateBlinkning()
    {
        if (_blinkActiveCR != null)
        {
            StopCoroutine(_blinkActiveCR);
            _blinkActiveCR = null;
        }
    }


    /// <summary>
    /// Starts the endless blink loop once; calling it again while the loop runs does nothing.
    /// </summary>
    public void ActivateBlinkning()
    {
        if (_blinkActiveCR == null)
        {
            _blinkActiveCR = StartCoroutine(PerformBlinkning());
        }
    }

    public IEnumerator PerformBlinkning()
    {
        while (true)
        {
            // The integer overload of Random.Range excludes its maximum, so each wait is a whole 5
            // to 11 seconds.
            yield return new WaitForSeconds(UnityEngine.Random.Range(5, 12));
            Blink();

        }
    }


    /// <summary>
    /// Refused while busy or when the controller has no HeadGestures layer.
    /// </summary>
    public void SetIdleHeadGesture(int idleGestureIndex, System.Action actionCompleteCallback = null)
    {
        if (IsBehaviorBusy)
        {
            return;
        }

        if (_headGestureLayer == -1)
        {
            return;
        }

        StartCoroutine(PerformIdleheadGesture(idleGestureIndex, actionCompleteCallback));
    }

    /// <summary>
    /// Refused while busy. The coroutine is stored in _actionCoroutine so that SetAction or
    /// OnEnable can stop it.
    /// </summary>
    public void SetIdleGesture(int idleGestureIndex, System.Action actionCompleteCallback = null)
    {
        if (IsBehaviorBusy)
        {
            return;
        }

        _actionCoroutine = StartCoroutine(PerformIdleGesture(idleGestureIndex, actionCompleteCallback));
    }
    /// <summary>
    /// Ignored while busy. A still-running action coroutine is stopped and reported through
    /// OnActionEnded before the new action takes over. Only MoveToTarget starts a coroutine; any
    /// other type just becomes the current action.
    /// </summary>
    public void SetAction(CharacterAction action, System.Action actionCompleteCallback = null)
    {
        if (IsBehaviorBusy)
        {
            return;
        }
        currentAction = action;

        if (_actionCoroutine != null)
        {
            StopCoroutine(_actionCoroutine);
            if (OnActionEnded != null)
            {
                OnActionEnded();
            }
        }

        switch (currentAction.Type)
        {
            case CharacterActionType.MoveToTarget:
                _actionCoroutine = StartCoroutine(PerformFollowTrajectory(actionCompleteCallback));
                break;

        }

    }

    public bool IsFollowingSpline
    {
        get
        {
            return CurrentAction.Type == CharacterActionType.MoveToTarget;
        }
    }



    public CharacterAction CurrentAction
    {
        get
        {
            return currentAction;
        }
    }


    /// <summary>
    /// Keeps a look target at least 0.4 from the eye midpoint along the same direction; for
    /// example, a point 0.1 away is moved out to 0.4.
    /// </summary>
    Vector3 EnsureLookAtDist(Vector3 lookAtDest)
    {
        Vector3 eyePos = GetAvarageEyePosition();
        Vector3 dest = lookAtDest;
        Vector3 dir = dest - eyePos;

        if (dir.magnitude < 0.4f)
        {
            dest = eyePos + dir.normalized * 0.4f;
        }

        return dest;
    }

    /// <summary>
    /// Runs at the start of each base-layer IK pass. It turns the look direction into a world
    /// point, decides whether look IK is wanted, and starts or winds down the head and eye blends
    /// that UpdateLookIk then plays.
    /// </summary>
    void UpdateLookAtDest()
    {
        if (!RootBone || !HeadBone)
        {
            return;
        }

        // Flattened head forward, used for the horizontal in-view test.
        Vector3 headForward = HeadBone.forward;
        headForward.y = 0;
        headForward.Normalize();

        // Last pass's activation, so that switching on and switching off can be told apart below.
        bool wasActive = _lookIkData.Active;
        bool active = true;

        Vector3 endpos = Vector3.zero;

        // Determine lookat pos
        if (_currentLookDirection == LookDirection.None)
        {
            active = false;
        }

        if (_currentLookDirection != LookDirection.None)
        {

            // WorldObject and Listener targets are kept at least 0.4 from the eyes; without a
            // target, or with no listener at all, look IK switches off.
            if (_currentLookDirection == LookDirection.WorldObject)
            {
                if(_lookAtTarget)
                {
                    endpos = EnsureLookAtDist(_lookAtTarget.position);
                }else
                {
                    active = false;
                }
                
            }
            else if (_currentLookDirection == LookDirection.Listener)
            {
                if (_currentListener)
                {
                    endpos = EnsureLookAtDist(_currentListener.GetAvarageEyePosition());
                }else if(_playerListener)
                {
                    endpos = EnsureLookAtDist(_mainCamera.transform.position);

                }else
                {
                    active = false;
                }
            }
            else if (_currentLookDirection == LookDirection.Camera)
            {
                // Camera uses the raw camera position, without the minimum distance.
                if (_mainCamera && EyeBones.Length == 2)
                {
                    endpos = _mainCamera.transform.position;
                }
            }
            else if (_currentLookDirection == LookDirection.Speaker)
            {
                // Speaker follows the first character currently speaking, or the camera when
                // nobody is.
                if(_listenToCharacters.Count>0)
                {
                    endpos = EnsureLookAtDist(_listenToCharacters[0].GetAvarageEyePosition());
                }else
                {
                    endpos = EnsureLookAtDist(_mainCamera.transform.position);
                }

            }
            else
            {
                //grab final look direction 
                Vector3 lookOrigin = transform.position;

                // Fixed directions start from the eye midpoint in head space and aim 20 units out.
                if (EyeBones.Length>0 && EyeBones[0]!=null && EyeBones[1]!=null)
                {
                    lookOrigin = HeadBone.InverseTransformPoint(GetAvarageEyePosition());

                    if(!IsMoving)
                    {
                        // Without the Head flag, extra forward weight (3 standing, 4 moving)
                        // flattens the direction so the eyes can reach it alone. For example, Down
                        // (0, -0.2, 1) becomes (0, -0.2, 4) before normalizing. While moving, the
                        // point is placed with the character's transform instead of the head's.
                        Vector3 offset = _directionVectors[(int)_currentLookDirection] + Vector3.forward * (_lookIKBodyPart.HasFlag(LookIKPart.Head) ? 0 : 3);
                        endpos = HeadBone.TransformPoint(lookOrigin + offset.normalized * 20f);

                    }else
                    {
                        Vector3 offset = _directionVectors[(int)_currentLookDirection] + Vector3.forward * (_lookIKBodyPart.HasFlag(LookIKPart.Head) ? 0 : 4);
                        endpos = transform.TransformPoint(lookOrigin + offset.normalized * 20f);

                    }
                    
                }

            }


        }

        // Compares horizontal directions only. The look becomes in view above a dot of 0.230,
        // about 77 degrees off the head's forward, and leaves view only below 0.192, about 79
        // degrees, so a target near the edge does not flicker on and off.
        Vector3 lookatDelta = endpos - HeadBone.position;
        lookatDelta.y = 0f;
        lookatDelta.Normalize();
        float inViewCheck = Vector3.Dot(lookatDelta, headForward);

        if (_targetInView)
        {
            if (inViewCheck < 0.192f)
            {
                _targetInView = false;
            }
        }
        else
        {
            if (inViewCheck > 0.230f)
            {
                _targetInView = true;
            }
        }

        // Look IK also needs UseLookIK and no outstanding disable request.
        active &= _targetInView && UseLookIK && UseLookIKCounter;


        _lookIkData.Active = active;


        // On a new target while active, the blend restarts from where head and eyes point now.
        // With the look definition's BlinkProbability, a blink of random depth from 0.5 to 1 is
        // started.
        if (_lookIkData.Active && _targetDirty)
        {
            _lookIkData.ResetSrc();

            if (UnityEngine.Random.value < _currentLookAtDef.BlinkProbability)
            {
                Blink( 10f,UnityEngine.Random.value/2f + 0.5f);
            }
        }

        // When just switched on, the blend starts from the rest forward points if the previous
        // blend had reached its end or nothing was running. Otherwise it continues from the
        // current mid-blend targets.
        if (_lookIkData.Active && !wasActive)
        {
            if (_lookIkData.Head.DestAmount >= 1f || !_lookIkData.Running)
            {
                _lookIkData.Head.CurrentTarget = GetHeadForward();
                _lookIkData.Eye.CurrentTarget =  GetEyeForward();
            }

            _lookIkData.ResetSrc();

            _lookIkData.Running = true;
        }

        bool updateDest = true;

        // While switched off but still running, both blends aim back at the rest forward points.
        // On the pass where it switched off, the blend restarts from the current targets.
        if (!_lookIkData.Active && _lookIkData.Running)
        {
            if(wasActive)
            {
                _lookIkData.ResetSrc();
            }

            _lookIkData.Head.CurrentDestTarget = GetHeadForward();
            _lookIkData.Eye.CurrentDestTarget =  GetEyeForward();
            updateDest = false;
        }

        // Once both head and eye blends have fully returned, running stops, and OnAnimatorIK stops
        // touching the bones.
        if (!_lookIkData.Active && _lookIkData.Head.DestAmount >=1f && _lookIkData.Eye.DestAmount>=1f)
        {
            _lookIkData.Running = false;
        }


        if (updateDest)
        {
            _lookIkData.Head.CurrentDestTarget = endpos;
            _lookIkData.Eye.CurrentDestTarget = endpos;
        }
        // Moves the current fidelity toward the requested value at 2 per second without
        // overshooting it.
        if (Mathf.Abs(_currentFidelity - _lookIKFidelity) > Mathf.Epsilon)
        {
            if (_currentFidelity < _lookIKFidelity)
            {
                _currentFidelity += Time.deltaTime * 2f;
                _currentFidelity = Mathf.Min(_currentFidelity, _lookIKFidelity);
            }
            else
            {
                _currentFidelity -= Time.deltaTime * 2f;
                _currentFidelity = Mathf.Max(_currentFidelity, _lookIKFidelity);

            }

        }

        // The look definition is chosen again only on a target change; an override always wins.
        CharacterLookAtDef lookAtDef = _currentLookAtDef;
        if (_targetDirty)
        {
            lookAtDef = Array.IndexOf(_directLookDirections, _currentLookDirection) == -1 ? LookAtIdle : LookAtDirect;
        }

        if(_LookAtDefOverride)
        {
            lookAtDef = _LookAtDefOverride;
        }

        // A definition change during a running blend stores the old curve, so the new curve fades
        // in instead of jumping.
        if (lookAtDef!=_currentLookAtDef)
        {
            if (_lookIkData.Running)
            {
                _lookIkData.Head.StoreCurve();
                _lookIkData.Eye.StoreCurve();
            }
            _currentLookAtDef = lookAtDef;
        }



        // Called every pass; SetMovement ignores a curve it already has.
        _lookIkData.Head.SetMovement(_currentLookAtDef.HeadMovement);
        _lookIkData.Eye.SetMovement(_currentLookAtDef.EyeMovement);


        Debug.DrawLine(HeadBone.position, _lookIkData.Eye.CurrentDestTarget, Color.red);
        Debug.DrawLine(HeadBone.position, _lookIkData.Eye.CurrentTarget, Color.yellow);

    }

    /// <summary>
    /// Point 5 units along the head's rest forward in world space. It is the neutral point the head
    /// blends from when look IK starts and back to when it ends.
    /// </summary>
    Vector3 GetHeadForward()
    {
        return HeadBone.position + transform.rotation * _origHeadAbsPose * Vector3.forward * 5f ;
    }

    /// <summary>
    /// Point 5 units ahead of the eye midpoint along the first eye's current forward.
    /// </summary>
    Vector3 GetEyeForward()
    {
        return GetAvarageEyePosition() + _eyeBones[0].forward*5f;
    }

    /// <summary>
    /// Does nothing unless fully active, so a Deactivated or Hidden character keeps its last
    /// parameter values.
    /// </summary>
    void Update()
    {

        if (!IsFullyActive)
        {
            return;
        }

        // The facial clip is sampled at the time since it was set, held at its end; for example, a
        // 2 s clip set 3 s ago is sampled at 2.
        if (_facialAnimation != null)
        {
            _faceFx.ManualActivation = true;
            _facialAnimation.SampleAnimation(gameObject, Mathf.Min(Time.time - _facialAnimationStartTime, _facialAnimation.length));
        }

        // Only the current emotion eases toward EmotionAmount (lerp factor 10 per second) with a
        // 0.5 s damped write; all other emotions are damped toward 0 over 0.1 s. Blending stops
        // once every Emotion_ value is below 0.0001, together with the eased amount when an
        // emotion is set. With an emotion set and EmotionAmount at 1, it keeps running.
        if (_hasEmotions && _emotionsRunning)
        {
            bool stopped = true;
            // Update emotion values
            for (int i = 1; i < _emotionNames.Length; i++)
            {
                ConversationEmotion emotion = (ConversationEmotion)i;
                if (emotion == _currentEmotion)
                {
                    _currentEmotionAmount = UnityEngine.Mathf.Lerp(_currentEmotionAmount, _emotionAmount, UnityEngine.Time.deltaTime * 10f);
                    _animator.SetFloat(_emotionNames[i], _currentEmotionAmount,0.5f,Time.deltaTime);

                    stopped &= _currentEmotionAmount<0.0001f;
                }else
                {
                    _animator.SetFloat(_emotionNames[i], 0,0.1f,Time.deltaTime);
                }
                stopped &= _animator.GetFloat(_emotionNames[i]) < 0.0001f;
            }
            _emotionsRunning = !stopped;
            
        }

        // During a move the character turns toward _movementRotation with a lerp factor of 5 per
        // second. Turn is the signed angle in radians to that rotation as seen from the character;
        // for example, a target 90 degrees to the right gives about 1.57.
        if (CurrentAction.Type == CharacterActionType.MoveToTarget)
        {
            Quaternion newRotation = Quaternion.Lerp(transform.localRotation, _movementRotation, Time.deltaTime * 5);
            Vector3 localFwd = transform.InverseTransformDirection(_movementRotation * Vector3.forward);
            _turnAmount = Mathf.Atan2(localFwd.x, localFwd.z);
            transform.localRotation = newRotation;
        }

        if (_hasMovementSupport)
        {

            _animator.SetFloat("MovementSpeed", _movementSpeed, 0.1f, Time.deltaTime);
            _animator.SetFloat("Turn", _turnAmount, 0.1f, Time.deltaTime);
            // IsMoving follows the damped MovementSpeed parameter, so it turns off only after that
            // value has decayed below 0.01, not as soon as _movementSpeed drops.
            bool moving = _animator.GetFloat("MovementSpeed") > 0.01f;
            _animator.SetBool("IsMoving", moving);
        }

        // MovementScale also sets the playback speed of every layer, not only of movement.
        _animator.speed = MovementScale;
    }



    /// <summary>
    /// Moves the character along the spline by root motion. Each frame the forward part of the
    /// Animator's delta position advances the spline parameter and the position is set on the
    /// spline. The ramped _movementSpeed feeds back into the animation that produces that motion.
    /// The loop ends when the parameter reaches 1.
    /// </summary>
    IEnumerator PerformFollowTrajectory(System.Action actionCompleteCallback = null)
    {
        BezierSpline trajectory = null;

        MoveToTargetAction moveAction = CurrentAction as MoveToTargetAction;

        trajectory = moveAction.Trajectory;
        Quaternion destRotation = moveAction.TargetOrientation;

        float progress = 0f;
        _movementRotation = transform.localRotation;

        float totalDistance = trajectory.Length;
        float easeInDistance = moveAction.EaseInDist;
        float easeOutDistance = moveAction.EaseOutDist;
        int curveNum = trajectory.CurveCount;

        float MaxSpeed = moveAction.Walk ? WalkVelocity : RunVelocity;

        float easeInTime = (easeInDistance / MaxSpeed) * 2f;
        float easeOutTime = (easeOutDistance / MaxSpeed) * 2f;


        float movementSpeed = 0f;
        float passedDistance = 0f;
        float passedTime = 0f;

        float blendTime = easeInTime + easeOutTime;
        float totalTime = (easeInTime + easeOutTime) + (totalDistance - easeInDistance - easeOutDistance) / MaxSpeed;


        while (progress < 1f)
        {

            Vector3 velocity = transform.forward;
            float xOffset = 0;

            // Root motion in character space; z drives progress and x is the optional sideways
            // offset.
            Vector3 deltapos = transform.InverseTransformDirection(_animator.deltaPosition);
         

            if (_speedFromAnimator)
            {

                xOffset = deltapos.x;
            }

            float remDistance = totalDistance - passedDistance;

            bool isblending = false;

            // Ramps from 1 up to MaxSpeed over the first EaseInDist. For example, running at 2.5
            // with a 0.2 ease, a passed distance of 0.1 gives 1.75.
            if (passedDistance < easeInDistance)
            {
                movementSpeed = Mathf.Lerp(1f, MaxSpeed, passedDistance / easeInDistance);
                isblending = true;
            }

            // Ramps down toward 1 over the last EaseOutDist. This test comes second, so where both
            // ramps overlap on a short path the ease-out value wins.
            if (remDistance < easeOutDistance)
            {
                movementSpeed = Mathf.Lerp(1f, MaxSpeed, remDistance / easeOutDistance);
                isblending = true;
            }

            if (!isblending)
            {
                movementSpeed = MaxSpeed;
            }


            velocity = trajectory.GetVelocity(progress);
            // Forward root motion is divided by the spline's speed at this point and by the curve
            // count to turn distance moved into spline parameter. Backward motion counts as zero,
            // so the character never goes back along the path, and a frame without root motion
            // leaves it in place.
            progress += Mathf.Max(0, deltapos.z / velocity.magnitude / curveNum);
            progress = Mathf.Clamp01(progress);


            // Distance is taken as a share of the total length, and the ease ramps are driven by
            // it.
            passedDistance = progress * totalDistance;

            Vector3 newPos = trajectory.GetPoint(progress);
            // Sideways root motion is added only when _speedFromAnimator is set; otherwise xOffset
            // is 0.
            newPos += transform.TransformDirection(new Vector3(xOffset, 0, 0));

            transform.localPosition = newPos;
            // The facing target follows the spline tangent, and Update turns the character toward
            // it.
            _movementRotation = Quaternion.LookRotation(velocity.normalized);

            _movementSpeed = movementSpeed;
            passedTime += Time.deltaTime;

            yield return null;
        }

        // After the path, the facing target is lerped from the final facing to TargetOrientation
        // over half a second, because amount grows by 2 per second.
        if (moveAction.UseTargetOrientation)
        {
            float amount = 0f;
            Quaternion origRotation = transform.localRotation;
            while (amount < 1f)
            {
                _movementRotation = Quaternion.Lerp(origRotation, destRotation, amount);
                amount += Time.deltaTime * 2f;
                yield return null;
            }
        }

        // Zeroing speed and turn lets the Animator parameters decay to idle.
        _turnAmount = 0;
        _movementSpeed = 0;
        // The move has ended, so nothing is left for SetAction to stop or report.
        _actionCoroutine = null;

        if (actionCompleteCallback != null)
        {
            actionCompleteCallback();
        }

        if (OnActionEnded != null)
        {
            OnActionEnded();
        }

        ResetAction();
      
    }

    /// <summary>
    /// Advances the head blend, then writes the clamped head rotation and the eye rotations through
    /// the Animator's IK bone overrides.
    /// </summary>
    void UpdateLookIk(float deltaTime)
    {
        Vector3 pos = GetAvarageEyePosition();
        _lookIkData.Head.CurrentSourcePos = pos;
        _lookIkData.Eye.CurrentSourcePos = pos;

        // Once per new target, the angle between the blend's start and end directions, as a share
        // of 180 degrees with a floor of 0.1, becomes _distFactor.
        if (_targetDirty)
        {
            _targetDotProd = Mathf.Clamp01(Vector3.Dot(_lookIkData.Head.GetSourcedir(), _lookIkData.Head.GetDestdir()));
            _distFactor = Mathf.Max(0.1f, Mathf.Acos(_targetDotProd) / Mathf.PI);
            _targetDirty = false;
        }

        if (_lookIkData.Running)
        {
            // Progress grows by deltaTime / _distFactor * turn speed / curve length / 2, and both
            // blends use the head turn speed. For example, with speed 1 and a curve 1 long, a 90
            // degree change (factor 0.5) takes 1 s and a tiny one (factor 0.1) takes 0.2 s.
            // Because the dot is clamped to 0 to 1, any change of 90 degrees or more counts as 90.
            _lookIkData.Head.DestAmount += deltaTime / _distFactor * _headIkTurnspeed / _lookIkData.Head.CurveLength / 2f;
            _lookIkData.Eye.DestAmount += deltaTime / _distFactor * _headIkTurnspeed / _lookIkData.Eye.CurveLength / 2f;
        }
        Vector3 dir = _lookIkData.Head.ProcessDir(deltaTime);
		
		Debug.DrawLine(HeadBone.position, _lookIkData.CurrentHeadTarget, Color.green);


		// Blend progress still advances while culled; only the bone writes are skipped.
		if (IsCulled || !_lookIkData.Running)
        {
            return;
        }

        Transform neck = _animator.GetBoneTransform(HumanBodyBones.Neck);
        // Rest head orientation in world space. Its inverse expresses both the wanted look and the
        // animated head relative to the rest pose.
        Quaternion sightRotation = transform.rotation * _origHeadAbsPose;
        Quaternion totalRotation = Quaternion.Inverse(sightRotation);
        Quaternion desiredRot = totalRotation * Quaternion.LookRotation(dir * 2f, Vector3.up);

        // headbone rotation in local space.
        Quaternion currentRotation = totalRotation * HeadBone.rotation;
     

        // convert desired rotation to parent local space
        Quaternion dstRotVal = Quaternion.Inverse(_origHeadParentPose) * desiredRot;
       

        // The wanted rotation is clamped per axis around the head's rest angles relative to its
        // parent, using the head constraint limits.
        Vector3 headAngles = dstRotVal.eulerAngles;
        Vector3 restAngles = _origHeadPose.eulerAngles;

        headAngles.x = ClampAngle(headAngles.x, restAngles.x + _headConstraintsMin.x, restAngles.x + _headConstraintsMax.x);
        headAngles.y = ClampAngle(headAngles.y, restAngles.y + _headConstraintsMin.y, restAngles.y + _headConstraintsMax.y);
        headAngles.z = ClampAngle(headAngles.z, restAngles.z + _headConstraintsMin.z, restAngles.z + _headConstraintsMax.z);

        // Back to relative headrotation 
        Quaternion restRelative = _origHeadParentPose * Quaternion.Euler(headAngles);

        // sightRotation * currentRotation equals the animated head rotation. Fidelity 0 therefore
        // applies the clamped look on top of the animation, and fidelity 1 applies it to the rest
        // pose and ignores the animated head.
        Quaternion headRotation = Quaternion.Lerp(sightRotation * currentRotation * restRelative,transform.rotation * _origHeadAbsPose  * restRelative, _currentFidelity);
      
        // Convert back to neck local
        Quaternion clampedHeadRot = Quaternion.Inverse(neck.rotation) * headRotation;

        // SetBoneLocalRotation takes the rotation relative to the parent bone, taken here as the
        // neck.
        _animator.SetBoneLocalRotation(HumanBodyBones.Head, Quaternion.Inverse(neck.rotation) * headRotation);

        Transform head = _animator.GetBoneTransform(HumanBodyBones.Head);
       
        // calculate middle between eyes.
        Vector3 left   = clampedHeadRot * (_animator.GetBoneTransform(HumanBodyBones.LeftEye).localPosition - head.localPosition);
        // The eye bones have not moved yet in this pass, so the eye positions are rebuilt from the
        // new head rotation instead of being read from the bones. The eye blend then starts from
        // their midpoint.
        left = transform.rotation* left + head.position;
        Vector3 right = clampedHeadRot * (_animator.GetBoneTransform(HumanBodyBones.RightEye).localPosition - head.localPosition);
        right = transform.rotation * right + head.position;

        _lookIkData.Eye.CurrentSourcePos = (left + right) / 2f;


        UnityEngine.Vector3 eyeDir = _lookIkData.Eye.ProcessDir(deltaTime);
     
        foreach (HumanBodyBones eyeBone in _eyes)
        {
            Transform eye = _animator.GetBoneTransform(eyeBone);

            // per eye weighting make the movement of the eye fit the head rotation.

            float headFactor = Vector3.Dot(eye.forward, head.forward);

            Quaternion desiredEyeRot = Quaternion.LookRotation(eyeDir * 2f* headFactor, eye.up);
            Vector3 eyeRotateDeg;
            Quaternion eyeRotate = Quaternion.Inverse(headRotation) * desiredEyeRot;
            eyeRotateDeg = eyeRotate.eulerAngles;

            Vector3 currentEyeAngles = eye.localEulerAngles;

            // Limits are offsets from each eye's current local angles. The left eye's x stays 35
            // to 2 degrees below it and the right eye's 2 to 35 degrees above, while y stays
            // within 30 degrees either way.
            if(eyeBone == HumanBodyBones.LeftEye)
            {
                eyeRotateDeg.x = ClampAngle(eyeRotateDeg.x, -35f + currentEyeAngles.x, -2f + currentEyeAngles.x);
                eyeRotateDeg.y = ClampAngle(eyeRotateDeg.y, -30f + currentEyeAngles.y, 30f + currentEyeAngles.y);
          

            }else
            {
                eyeRotateDeg.x = ClampAngle(eyeRotateDeg.x,2f + currentEyeAngles.x, 35f + currentEyeAngles.x);
                eyeRotateDeg.y = ClampAngle(eyeRotateDeg.y, currentEyeAngles.y - 30f, currentEyeAngles.y + 30f);
            }
         
            _animator.SetBoneLocalRotation(eyeBone, Quaternion.Euler(eyeRotateDeg));

        }

    }



    /// <summary>
    /// Resets the shadow bone again after animation and IK, so it keeps its world-identity rotation
    /// at the end of the frame.
    /// </summary>
    void LateUpdate()
    {
        if(ShadowBone)
        {
            ShadowBone.rotation = Quaternion.identity;
        }
    }



    /// <summary>
    /// Only the base layer pass does any work.
    /// </summary>
    void OnAnimatorIK(int layerIndex)
    {
        if (!IsFullyActive)
        {
            return;
        }

        if (layerIndex == 0)
        {
            if(ShadowBone)
            {
                ShadowBone.rotation = Quaternion.identity;
            }

            
            UpdateLookAtDest();

            // With no blend running, the current targets are snapped to their destinations and no
            // bones are touched, leaving the animation's own head and eyes.
            if (!_lookIkData.Running)
            {
                _lookIkData.ResetCurrent();
                _updateIk = false;
                _updateDelta = 0;
                return;
            }

            

            UpdateLookIk(Time.deltaTime);
        }
    }


    /// <summary>
    /// Clamps an Euler angle that may arrive in the 0 to 360 range against limits that may straddle
    /// zero. With a negative min and a positive max, an out-of-range angle is first shifted down by
    /// 360; for example, 350 with limits -40 to 15 becomes -10 and is kept. If it is still outside,
    /// the limit nearer by shortest arc wins: 200 becomes -160, which is 120 degrees from -40 and
    /// 175 from 15, so -40 is returned.
    /// </summary>
    private static float ClampAngle(float angle, float min, float max)
    {
        if (min < 0 && max > 0 && (angle > max || angle < min))
        {
            angle -= 360;
            if (angle > max || angle < min)
            {
                if (Mathf.Abs(Mathf.DeltaAngle(angle, min)) < Mathf.Abs(Mathf.DeltaAngle(angle, max)))
                {
                    return min;
                }
                else
                {
                    return max;
                }
            }
        }
        else if (min > 0 && (angle > max || angle < min))
        {
            angle += 360;

            if (angle > max || angle < min)
            {
                if (Mathf.Abs(Mathf.DeltaAngle(angle, min)) < Mathf.Abs(Mathf.DeltaAngle(angle, max)))
                {
                    return min;
                }
                else
                {
                    return max;
                }
            }
        }

        if (angle < min)
        {
            return min;
        }
        else if (angle > max)
        {
            return max;
        }
        else
        {
            return angle;
        }
    }




    // For state selection randomization

    public List<CharacterBehaviorParam.Posture> GetValidPostures(CharacterBehaviour.BehaviorState state)
    {
        // Start with all postures :
        List<CharacterBehaviorParam.Posture> result = new List<CharacterBehaviorParam.Posture>();

        // With behaviour parameters, the state's seated or standing postures are kept only if a
        // state exists for their index, with their own probabilities; a posture listed twice is
        // returned twice.
        if(BehaviorParams)
        {
            CharacterBehaviorParam.StateSetting set = BehaviorParams.StateSettings[(int)state];

            CharacterBehaviorParam.Posture[] statePostures = IsSeated ? set.SeatedPostures : set.StandingPostures;

            foreach(CharacterBehaviorParam.Posture p in statePostures)
            {
                foreach(CharacterBehaviorParam.Posture validPosture in _validPostures)
                {
                    if(p.PostureIndex == validPosture.PostureIndex)
                    {
                        result.Add(p);
                    }
                }
            }
        }else
        {
            // Without parameters the shared list itself is returned, with every entry at
            // probability 1, so callers must not modify it.
            return _validPostures;
        }

        return result;
    }

    /// <summary>
    /// Same as EnsureValidPosture, with the state given as its integer value.
    /// </summary>
    public void EnsureValidPostureInt(int stateIndex)
    {
        var state = (CharacterBehaviour.BehaviorState)stateIndex;
        List<CharacterBehaviorParam.Posture> allowedPostures = GetValidPostures(state);
        if (allowedPostures.FindIndex((x) => { return x.PostureIndex == _postureIndex; }) == -1)
        {
            // Invalid posture set new one
            SetRandomValidPosture(state);
        }
    }

    /// <summary>
    /// Picks a new random posture only when the current index is not allowed in this state.
    /// </summary>
    public void EnsureValidPosture(CharacterBehaviour.BehaviorState state)
    {
       
        List<CharacterBehaviorParam.Posture> allowedPostures = GetValidPostures(state);
        if(allowedPostures.FindIndex((x) => { return x.PostureIndex == _postureIndex; })==-1)
        {
            // Invalid posture set new one
            SetRandomValidPosture(state);
        }
    }

    public bool SetRandomValidPostureInt(int state)
    {
        return SetRandomValidPosture((CharacterBehaviour.BehaviorState)state);
    }

    /// <summary>
    /// Picks an index with a chance proportional to its weight: weights are normalized and summed
    /// until the running total passes a uniform draw. For example, weights 1 and 3 give totals 0.25
    /// and 1.0, so a draw of 0.3 returns 1. The epsilon test lets the index where the total reaches
    /// 1 win despite rounding. With empty input, or weights that sum to zero, it returns 0.
    /// </summary>
    int GetRandomIndex(float[] probabilities)
    {
        float totalprob = 0;
        for (int i = 0; i < probabilities.Length; i++)
        {
            totalprob += probabilities[i];
        }

        float passedProb = 0;
        float rand = UnityEngine.Random.value;

        for (int i = 0; i < probabilities.Length; i++)
        {
            passedProb += probabilities[i] / totalprob;

            if (passedProb > rand || passedProb>(1f-Mathf.Epsilon))
            {
                return i;
            }
        }

        return 0;
    }

    /// <summary>
    /// Returns true whenever a posture was drawn, even if SetPostureIndex then ignores it, for
    /// example while busy or when it equals the current one.
    /// </summary>
    public bool SetRandomValidPosture(CharacterBehaviour.BehaviorState state)
    {
        bool result = true;

        List<CharacterBehaviorParam.Posture> allowedPostures = GetValidPostures(state);

        if (allowedPostures.Count > 0)
        {
            float[] probabilities = new float[allowedPostures.Count];
      
            for (int i = 0; i < allowedPostures.Count; i++)
            {
                probabilities[i] = allowedPostures[i].Probability;
            }

            int posIndex = GetRandomIndex(probabilities);

            SetPostureIndex(allowedPostures[posIndex].PostureIndex);
        }
        else
        {
            result = false;
        }

        return result;

    }

    public void SetRandomValidLookDirectionInt(int state)
    {
        SetRandomValidLookDirection((CharacterBehaviour.BehaviorState)state);
    }

    /// <summary>
    /// Draws a value between 0 and the total weight and takes the first direction whose running sum
    /// reaches it. For example, with the default Camera, Down and Left at weight 1 each, a draw of
    /// 1.5 passes 1 and reaches 2 at Down. An empty list gives None.
    /// </summary>
    public void SetRandomValidLookDirection(CharacterBehaviour.BehaviorState state)
    {


        List<CharacterBehaviorParam.ValidLookDirection> lookdirs = new List<CharacterBehaviorParam.ValidLookDirection>();

        if (BehaviorParams != null)
        {
            lookdirs = new List<CharacterBehaviorParam.ValidLookDirection>(BehaviorParams.StateSettings[(int)state].ValidLookDirections);
        }
        else
        {
            List<CharacterBehaviorParam.ValidLookDirection> newLookDirs;
            newLookDirs = new List<CharacterBehaviorParam.ValidLookDirection>();

            newLookDirs.Add(new CharacterBehaviorParam.ValidLookDirection(LookDirection.Camera, 1));
            newLookDirs.Add(new CharacterBehaviorParam.ValidLookDirection(LookDirection.Down, 1));
            newLookDirs.Add(new CharacterBehaviorParam.ValidLookDirection(LookDirection.Left, 1));
            lookdirs = newLookDirs;

        }

        float totalWeight = 0f;
        foreach (CharacterBehaviorParam.ValidLookDirection w in lookdirs)
        {
            totalWeight += w.Probability;
        }

        int lookIndex = 0;
        float val = UnityEngine.Random.Range(0f, totalWeight);

        float passed = 0f;

        for (int i = 0; i < lookdirs.Count; i++)
        {
            passed += lookdirs[i].Probability;

            if (val <= passed)
            {
                lookIndex = i;
                break;
            }
        }

        SetLookDirection(lookIndex >= (lookdirs.Count) ? LookDirection.None : lookdirs[lookIndex].Direction);

    }

    public bool SetRandomValidHeadGestureInt(int state)
    {
        return SetRandomValidHeadGesture((CharacterBehaviour.BehaviorState)state);
    }


    /// <summary>
    /// Candidates are the head gesture indices from 0 up to the last Head_Gesture state. With
    /// behaviour parameters, only the state's listed indices among them are kept, minus the one
    /// played last; without parameters, all of them, including the last played. One candidate is
    /// picked uniformly. It returns false when none is left, and true does not mean the gesture
    /// plays, since SetIdleHeadGesture refuses while busy.
    /// </summary>
    public bool SetRandomValidHeadGesture(CharacterBehaviour.BehaviorState state)
    {

        bool result = true;

        List<int> validGestures = new List<int>();

        // Grab list of all gesture names
        int gestureCount = GetLastAvailableHeadGestureIndex();
        for (int i = 0; i <= gestureCount; i++)
        {
            validGestures.Add(i);
        }

        List<int> idleGestures = new List<int>();

        if (BehaviorParams)
        {

            CharacterBehaviorParam.StateSetting set = BehaviorParams.StateSettings[(int)state];

            int[] headGestures = set.HeadGestures;

            for (int i = 0; i < headGestures.Length; i++)
            {
                if (validGestures.Contains(headGestures[i]))
                {
                    if (_lastHeadGestureIndex == -1 || _lastHeadGestureIndex != headGestures[i])
                    {
                        idleGestures.Add(headGestures[i]);
                    }
                }
            }
        }
        else
        {
            idleGestures = validGestures;
        }

        if (idleGestures.Count > 0)
        {
			result = true;

			int n = UnityEngine.Random.Range(0, idleGestures.Count);

            SetIdleHeadGesture(idleGestures[n]);
        }else
        {
            result = false;
        }


        return result;
    }



    // Randomizer 
    public bool SetRandomValidGestureInt(int state)
    {
        return SetRandomValidGesture((CharacterBehaviour.BehaviorState)state);
    }

    /// <summary>
    /// With parameters it keeps the state's gesture definitions for the current seating and posture
    /// that exist in the graph and differ from the last gesture, with their own weights. Without
    /// parameters it takes every existing gesture of the current posture at weight 1.
    /// GetRandomIndex then draws one.
    /// </summary>
    public bool SetRandomValidGesture(CharacterBehaviour.BehaviorState state)
    {
        bool result = true;

        List<CharacterBehaviorParam.GesturePosture> idleGestures = new List<CharacterBehaviorParam.GesturePosture>();

        if (BehaviorParams)
        {

            CharacterBehaviorParam.StateSetting set = BehaviorParams.StateSettings[(int)state];

            CharacterBehaviorParam.GesturePosture[] postureGestures = IsSeated ? set.GestureDefsSeated : set.GestureDefsStanding;

            for (int i = 0; i < postureGestures.Length; i++)
            {

                CharacterBehaviorParam.GesturePosture def = postureGestures[i];
                if (def.PostureIndex == _postureIndex)
                {
                    if (_validGestures.FindIndex((x) => { return x.PostureIndex == def.PostureIndex && x.GestureIndex == def.GestureIndex; }) != -1)
                    {
                        if (_lastGestureIndex == -1 || _lastGestureIndex != def.GestureIndex)
                        {
                            idleGestures.Add(def);
                        }
                    }

                }
            }
        }
        else
        {
            // If no special weighting - fetch all allowed animation for character.
            foreach (CharacterBehaviorParam.GesturePosture gp in _validGestures)
            {
                if (gp.PostureIndex == _postureIndex)
                {
                    idleGestures.Add(gp);
                }
            }
        }

        if (idleGestures.Count > 0)
        {
            float[] probabilities = new float[idleGestures.Count];
            for (int i = 0; i < idleGestures.Count; i++)
            {
                probabilities[i] = idleGestures[i].Probability;
            }

            int gestIndex = GetRandomIndex(probabilities);

            SetIdleGesture(idleGestures[gestIndex].GestureIndex, null);
        }else
        {
            result = false;
        }

        return result;
    }

    /// <summary>
    /// Probes Head_Gesture_00, Head_Gesture_01 and so on in the head layer until one is missing,
    /// and returns the last index that exists. It returns -1 when the first is missing or the layer
    /// does not exist.
    /// </summary>
    public int GetLastAvailableHeadGestureIndex()
    {
        bool exists = true;
        int index = 0;
        if (_headGestureLayer == -1)
        {
            return -1;
        }

        while (exists)
        {
            int stateHash = Animator.StringToHash(string.Format("Head_Gesture_{0:00}", index));
            exists &= _animator.HasState(_headGestureLayer, stateHash);
            if (exists)
            {
                index++;
            }

        }
        return index - 1;
    }

    /// <summary>
    /// Probes names such as Stand_01_IdleGesture_00 on layer 0 for the current seating, and returns
    /// the last existing gesture index, or -1 when there is none.
    /// </summary>
    public int GetLastAvailableIdleGestureIndex(int postureIndex)
    {
        string prefix = string.Format("{0}_{1:00}_IdleGesture", IsSeated ? "Seated" : "Stand",postureIndex);

        bool exists = true;
        int index = 0;
        while (exists)
        {
            int stateHash = Animator.StringToHash(string.Format("{0}_{1:00}", prefix, index));
            exists &= _animator.HasState(0, stateHash);
            if (exists)
            {
                index++;
            }

        }
        return index - 1;
    }

    public int GetLastAvailableIdleGestureIndex()
    {
        return GetLastAvailableIdleGestureIndex(PostureIndex);
    }

    /// <summary>
    /// Probes Stand_00 or Seated_00 upward on layer 0 and returns the last existing posture index,
    /// or -1 when there is none.
    /// </summary>
    public int GetLastAvailablePostureIndex()
    {
        bool exists = true;
        string prefix = IsSeated ? "Seated" : "Stand";
        int index = 0;
        while (exists)
        {
            exists &= _animator.HasState(0, Animator.StringToHash(string.Format("{0}_{1:00}", prefix, index)));
            if (exists)
            {
                index++;
            }

        }
        return index - 1;
    }

    /// <summary>
    /// For example, gesture 2 in standing posture 1 gives Stand_01_IdleGesture_02.
    /// </summary>
    string GetAnimatorIdleStateName(int gestureIndex,int postureIndex,bool seated)
    {
        if (!seated)
        {
            return string.Format("Stand_{0:00}_IdleGesture_{1:00}", postureIndex, gestureIndex);
        }
        else
        {
            return string.Format("Seated_{0:00}_IdleGesture_{1:00}", postureIndex, gestureIndex);
        }
    }

    private bool _isAnimationBusy = false;
    private bool _isVoiceRec = false;

    /// <summary>
    /// Sets the busy flag, the index and the parameter, then waits until layer 0 is in the new
    /// posture state while the Animator transitions there by itself. The flag stays set until that
    /// state is reached, so other behaviour requests are refused or wait meanwhile. With a missing
    /// state it only logs a warning and releases the flag.
    /// </summary>
    IEnumerator PerformPostureChange(int postureIndex)
    {
       
        IsBehaviorBusy = true;
        _postureIndex = postureIndex;
        _animator.SetInteger("PostureIndex", postureIndex);

        if(_animator)
        {
            string postureStateName = GetPostureState(postureIndex);

            if (!_animator.HasState(0, Animator.StringToHash(postureStateName)))
            {
                Log.Warn(Tag.Character, "State doesnt exist in graph {0}", postureStateName);
            }
            else
            {
                _lastGestureIndex = -1;
                _lastHeadGestureIndex = -1;

                yield return new WaitUntil(() => { return _animator.GetCurrentAnimatorStateInfo(0).IsName(postureStateName); });
	     	}

        }

        IsBehaviorBusy = false;

    }


    /// <summary>
    /// Holds the busy flag from the start, waits 0.2 s, then fires the head gesture trigger with
    /// its index. It then waits for the head layer to enter and then leave the gesture state. The
    /// callback runs even when the state is missing, and resetting the trigger afterwards clears it
    /// if it was never consumed.
    /// </summary>
    IEnumerator PerformIdleheadGesture(int index, System.Action gestureCompleteCallback = null)
    {
        IsBehaviorBusy = true;

        yield return new WaitForSeconds(0.2f);
        if (_animator)
        {
            string stateName = string.Format("Head_Gesture_{0:00}", index);
            if (!_animator.HasState(_headGestureLayer, Animator.StringToHash(stateName)))
            {
                Log.Warn(Tag.Character, "State doesnt exist in graph {0}. Requested gesture{1} Current posture:{2}", stateName, index, _postureIndex);


            }
            else
            {
                _animator.SetTrigger("IdleHeadGesture");
                _animator.SetInteger("IdleHeadGestureIndex", index);
                _lastHeadGestureIndex = index;
                yield return new WaitUntil(() => { return _animator.GetCurrentAnimatorStateInfo(_headGestureLayer).IsName(stateName); });
                yield return new WaitUntil(() => { return !_animator.GetCurrentAnimatorStateInfo(_headGestureLayer).IsName(stateName); });
            }

            if (gestureCompleteCallback != null)
            {
                gestureCompleteCallback();
            }

            _animator.ResetTrigger("IdleHeadGesture");

            _animator.SetInteger("IdleHeadGestureIndex", 0);
        }

        IsBehaviorBusy = false;
    }

    /// <summary>
    /// Same enter-then-leave wait on layer 0 for the posture's idle gesture state. _actionCoroutine
    /// is cleared before the callbacks, so a SetAction made from them does not stop or report this
    /// gesture. ResetAction runs before the busy flag is released.
    /// </summary>
    IEnumerator PerformIdleGesture(int index, System.Action gestureCompleteCallback = null)
    {
        IsBehaviorBusy = true;

        if (_animator)
        {
            string stateName = GetAnimatorIdleStateName(index, _postureIndex, IsSeated);

            if (!_animator.HasState(0, Animator.StringToHash(stateName)))
            {
                Log.Warn(Tag.Character, "State doesnt exist in graph {0}. Requested gesture{1} Current posture:{2}", stateName, index, _postureIndex);

            }
            else
            {
                _animator.SetTrigger("IdleGesture");
                _animator.SetInteger("IdleIndex", index);
                _lastGestureIndex = index;
                yield return new WaitUntil(() => { return _animator.GetCurrentAnimatorStateInfo(0).IsName(stateName); });
                yield return new WaitUntil(() => { return !_animator.GetCurrentAnimatorStateInfo(0).IsName(stateName); });
            }

            _actionCoroutine = null;

            if (gestureCompleteCallback != null)
            {
                gestureCompleteCallback();
            }

            if (OnActionEnded != null)
            {
                OnActionEnded();
            }

            ResetAction();

            _animator.ResetTrigger("IdleGesture");

            _animator.SetInteger("IdleIndex",0);
        }

        IsBehaviorBusy = false;

    }

    /// <summary>
    /// Each start adds one entry, even for a character already listed, and each stop removes one,
    /// so overlapping lines from the same speaker stay balanced.
    /// </summary>
    public void OnOtherCharacterStartSpeak(CharController speakingCharacter)
    {
        if (speakingCharacter != this)
        {
            _listenToCharacters.Add(speakingCharacter);

            if (_currentLookDirection == LookDirection.Speaker)
            {
                _targetDirty = true;

            }
        }

    }

    /// <summary>
    /// A change of speaker list redirects the look only when Speaker is the current direction.
    /// </summary>
    public void OnOtherCharacterStopSpeak(CharController speakingCharacter)
    {
        if (speakingCharacter != this)
        {
            _listenToCharacters.Remove(speakingCharacter);
            if (_currentLookDirection == LookDirection.Speaker)
            {
                _targetDirty = true;

            }
        }
    }

    public void OnOtherCharacterStartTriggerMicroExpression(CharController triggeringCharacter, ReactionTrigger trigger)
    {
        if (triggeringCharacter != this)
        {
            TriggerMicroExpression(trigger);
        }

    }

    // End 
    #endregion

    #region LookIK implementation

    // utility classes

    class LookIkDirectionData
    {
        /// <summary>
        /// World-space points. CurrentSourcePos is where the look comes from, the eye midpoint.
        /// CurrentSourceTarget is where it pointed when the blend started, CurrentDestTarget is
        /// where it should end, and CurrentTarget is the blended point along the current direction.
        /// </summary>
        public Vector3 CurrentSourcePos;
        public Vector3 CurrentSourceTarget;        
        public Vector3 CurrentDestTarget;
        public Vector3 CurrentTarget;

        /// <summary>
        /// _destAmount is blend progress from 0 to 1, and _movement maps progress times _length to
        /// a blend weight. The stored values and _blend crossfade from a previous curve after
        /// StoreCurve.
        /// </summary>
        float _destAmount;
        AnimationCurve _movement;
        float _length;
        public float _storedLength;
        public float _storedVal;

        public float _blend = 1f;

        /// <summary>
        /// Freezes the current curve length and weight, so ProcessDir fades a newly set curve in
        /// over a quarter second instead of jumping.
        /// </summary>
        public void StoreCurve()
        {
            _storedLength = _length;
            if (_movement != null)
            {
                _storedVal = GetDestAmount();
            } else
            {
                _storedVal = 0;
            }
            _blend = 0;
        }

        /// <summary>
        /// A new curve's length is the time of its last key, so the curve needs at least one key.
        /// Passing the same curve again does nothing.
        /// </summary>
        public void SetMovement(AnimationCurve curve)
        {
            if (curve != _movement)
            {
                _movement = curve;
                _length = curve.keys[curve.length - 1].time;
            }
        }

        /// <summary>
        /// While crossfading between curves the length is lerped; for example, a stored 1 and a new
        /// 2 at blend 0.5 give 1.5.
        /// </summary>
        public float CurveLength
        {
            get
            {
                if (_blend >= 1f)
                {
                    return _length;
                }
                else
                {
                    return Mathf.Lerp(_storedLength, _length, _blend);
                }
            }
        }

        /// <summary>
        /// True only strictly between the start and the end of the blend.
        /// </summary>
        public bool IsMoving
        {
            get
            {
                return _destAmount > Mathf.Epsilon && _destAmount < 1f - Mathf.Epsilon;
            }
        }
        /// <summary>
        /// Values are clamped to 0 to 1, so overshooting increments stop at the end.
        /// </summary>
        public float DestAmount
        {
            get
            {
                return _destAmount;
            }
            set
            {
                _destAmount = Mathf.Clamp01(value);
            }
        }

        public Vector3 GetSourcedir()
        {
            return (CurrentSourceTarget - CurrentSourcePos).normalized;
        }

        public Vector3 GetDestdir()
        {
            return (CurrentDestTarget - CurrentSourcePos).normalized;
        }

        /// <summary>
        /// Curve value at the current progress, faded from the stored value while a curve change is
        /// blending in.
        /// </summary>
        float GetDestAmount()
        {
            float dest = _movement.Evaluate(_destAmount * _length);
            if (_blend < 1f)
            {
                dest = Mathf.Lerp(_storedVal, dest, _blend);
            }

            return dest;
        }

        /// <summary>
        /// Advances the curve crossfade at 4 per second, then lerps unclamped between the start and
        /// end directions by the curve value, so a curve above 1 overshoots the target. The result
        /// is not normalized, and CurrentTarget is placed at twice it from the source.
        /// </summary>
        public Vector3 ProcessDir(float deltaTime)
        {
            if (_blend < 1f)
            {
                _blend += deltaTime * 4f;
                _blend = Mathf.Clamp01(_blend);
            }

            Vector3 dir0 = GetSourcedir();
            Vector3 dir1 = GetDestdir();

            float moveVal = GetDestAmount();

            Vector3 dir = Vector3.LerpUnclamped(dir0, dir1, moveVal);

            CurrentTarget = dir * 2f + CurrentSourcePos;

            return dir;
        }
    }

    /// <summary>
    /// Pairs the head and eye blends. Active means a target is wanted this pass; Running means a
    /// blend is in progress or held, including the blend back to rest after switching off.
    /// </summary>
    class LookIkData
    {
        public bool Active;
        public bool Running;
        Vector3 _currentSrcTarget;


        public LookIkDirectionData Head = new LookIkDirectionData();
        public LookIkDirectionData Eye = new LookIkDirectionData();


        public void Init(Vector3 initpos)
        {
            Head.CurrentTarget = initpos;
            Eye.CurrentTarget = initpos;
        }
		
		/// <summary>
		/// Jumps both current targets to their destinations without blending.
		/// </summary>
		public void ResetCurrent()
		{
			Head.CurrentTarget = Head.CurrentDestTarget;
			Eye.CurrentTarget = Eye.CurrentDestTarget;
		}
        public Vector3 CurrentHeadTarget
        {
            get
            {
                return Head.CurrentTarget;
            }
        }

        public Vector3 CurrentEyeTarget
        {
            get
            {
                return Eye.CurrentTarget;
            }
        }

        /// <summary>
        /// Starts a new blend: the current points become the start and progress goes back to 0.
        /// </summary>
        public void ResetSrc()
        {
            Head.CurrentSourceTarget = Head.CurrentTarget;
            Eye.CurrentSourceTarget = Eye.CurrentTarget;
            Head.DestAmount = 0;
            Eye.DestAmount = 0;
        }
    }

    #endregion

}
