/*
 * Debug harness that spawns one character prefab at a time and drives its CharController through
 * IMGUI buttons and DebugDropDown components. Awake builds nine dropdowns, each stored in the
 * _dropDowns slot given by its DropDowns value. OnEnable spawns character 0 through
 * UpdateCharacter, which swaps the live instance, repopulates the Lines and Parameters lists and
 * builds a stripped copy for animation events. The dropdown callbacks and OnGUI read
 * _charController when they run, so they always act on the current character. While one dropdown
 * is open, the others ignore selection.
 */
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CharacterTest : MonoBehaviour {
    public ConversationTarget TestBox;
    [System.NonSerialized]
    private int _boxlineIndex;

    public GameObject MachinePrefab;

    public Transform SpeakerPos;
    public GameObject SpeakerPrefab;
    private CharController _speaker;
    private bool _speakerSpeaking;

    private VKMachineController _machine;
    public Transform MachinePos;
    public Transform MachineEyeFocus;

    public BehaviourTree DefaultBehaviour;

    /// <summary>
    /// Replaced by AddParameters; an entry's position here plus one is its index in the Parameters
    /// dropdown.
    /// </summary>
    public CharacterBehaviorParam[] CharacterParams;
    public CharacterLookAtDef[] LookAtDefs;

    /// <summary>
    /// Raised with the line name after each conversation line starts playing, whether it was picked
    /// from the dropdown or replayed with the "@" button.
    /// </summary>
    public Action<string> OnLineSelected;

    // List of characters and targets
    public GameObject[] Characters;
    /// <summary>
    /// Awake appends the main camera as the last entry, so cycling targets also reaches the camera.
    /// </summary>
    public Transform[] Targets;
    /// <summary>
    /// -1 means no look target; otherwise this is an index into Targets.
    /// </summary>
    private int _currentTarget = -1;

    /// <summary>
    /// Every ConversationEmotion value in enum order; _currentEmotionIndex indexes this array for
    /// the emotion button.
    /// </summary>
    private CharController.ConversationEmotion[] emotions;
    private int _currentEmotionIndex;
    private CharacterBehaviour.BehaviorState  _currentBehaviourState;

    // The current character
    private CharController _charController;
    private CharacterFaceFx _faceFx;
    private int _currentCharacterIndex;
    private GameObject _dropdownObj;
    /// <summary>
    /// Live spawned character; destroyed when another character is selected or this component is
    /// disabled.
    /// </summary>
    private GameObject _currentCharacterInstance;
    /// <summary>
    /// Second copy of the same prefab, stripped for animation-event use and rebuilt on each
    /// character change.
    /// </summary>
    private GameObject _animEventObj;

    // True when the character is in a state which should be in a conversation
    bool inconversation;

    /// <summary>
    /// Stored once so UpdateCameraPosition always offsets from this value instead of from the
    /// camera's current position.
    /// </summary>
    private Vector3 _camOrigPos;

    private string current_line;

    private int _lastPostureIndex;

    /// <summary>
    /// Current manually setted look at direction
    /// </summary>
    private int _currentLookAtDirection;

    /// <summary>
    /// Handle to the pending StartCharacterBT coroutine, kept so a second toggle of the behaviour
    /// button can stop it.
    /// </summary>
    private Coroutine _StartCharacterBT;

    private bool _gazeAt;

    private int _lookIkFid; // DEBUGGING

    /// <summary>
    /// IK activation
    /// </summary>
    private bool _ikActive = true;

    /// <summary>
    /// Debug Dropdown list
    /// </summary>
    enum DropDowns
    {
        /// <summary>
        /// Each member's integer value is the slot its dropdown occupies in _dropDowns.
        /// </summary>
        Parameters,
        Postures,
        Gestures,
        HeadGestures,
        Characters,
        Lines,
        LookIkDirection,
        LookIkType,
        ActivationType
    };
    /// <summary>
    /// Debug dropdowns
    /// </summary>
    private DebugDropDown[] _dropDowns;

    /// <summary>
    /// Awake runs before OnEnable, so every dropdown exists before OnEnable enables them and spawns
    /// the first character.
    /// </summary>
    void Awake()
    {
        // One slot per DropDowns name (nine); each is filled below by casting the enum member to
        // its index.
        _dropDowns = new DebugDropDown[Enum.GetNames(typeof(DropDowns)).Length];

        _camOrigPos = Camera.main.transform.position;

        // Add a character target
        List<Transform> targetList = new List<Transform>(Targets);
        // With two scene targets, indices 0 and 1 are those transforms and index 2 is the camera.
        targetList.Add(Camera.main.transform);
        Targets = targetList.ToArray();

        emotions = (CharController.ConversationEmotion[])Enum.GetValues(typeof(CharController.ConversationEmotion));

        DebugDropDown dropDown;

        // Param index
        dropDown = gameObject.AddComponent<DebugDropDown>();
        dropDown.dropDownRect = new Rect(910, 45, 300, 250);
        // Holds a single empty entry with no OnChanged until AddParameters supplies the real list
        // and handler.
        dropDown.list = new string[] { string.Empty };

        _dropDowns[(int)DropDowns.Parameters] = dropDown;

        // Posture index dropdown
        dropDown = gameObject.AddComponent<DebugDropDown>();
        // Left empty here; UpdateIdle fills it once a character exists.
        dropDown.list = new string[0];
        dropDown.OnChanged = (name, index) => OnPostureIndexSelected(index);
        dropDown.dropDownRect = new Rect(410, 20, 70, 250);

        _dropDowns[(int)DropDowns.Postures] = dropDown;

        // Gesture index dropdown
        dropDown = gameObject.AddComponent<DebugDropDown>();
        dropDown.list = new string[0];
        // The lambda reads _charController at selection time, so it targets whichever character is
        // current.
        dropDown.OnChanged = (name, index) => _charController.SetIdleGesture(index);
        dropDown.dropDownRect = new Rect(480, 20, 70, 250);

        _dropDowns[(int)DropDowns.Gestures] = dropDown;

        // Head Gesture dropdown
        dropDown = gameObject.AddComponent<DebugDropDown>();
        dropDown.list = new string[0];
        dropDown.OnChanged = (String name, int index) => _charController.SetIdleHeadGesture(index);
        dropDown.dropDownRect = new Rect(480, 45, 70, 250);

        _dropDowns[(int)DropDowns.HeadGestures] = dropDown;

        // Character dropdown
        dropDown = gameObject.AddComponent<DebugDropDown>();
        // Sized to Characters so a dropdown index maps straight to a Characters index; null
        // prefabs show as empty names.
        dropDown.list = new string[Characters.Length];
        dropDown.OnChanged = (name, index) => OnCharacterSelected(index);
        dropDown.dropDownRect = new Rect(910, 20, 300, 250);

        int c = 0;
        foreach(GameObject character in Characters)
        {
            dropDown.list[c] = character != null ? character.name : string.Empty;
            c++;
        }
        _dropDowns[(int)DropDowns.Characters] = dropDown;

        // Lines dropdown
        dropDown = gameObject.AddComponent<DebugDropDown>();
        // Its list and OnChanged are assigned per character in UpdateCharacter.
        dropDown.dropDownRect = new Rect(580, 20, 300, 800);

        _dropDowns[(int)DropDowns.Lines] = dropDown;

        // Look ik direction
        dropDown = gameObject.AddComponent<DebugDropDown>();
        dropDown.dropDownRect = new Rect(210, 410, 100, 800);
        dropDown.list = System.Enum.GetNames(typeof(CharController.LookDirection));
        dropDown.OnChanged = (name, index) => OnLookDirectionChanged(index);

        _dropDowns[(int)DropDowns.LookIkDirection] = dropDown;
        
        // Look IK TYPE 
        dropDown = gameObject.AddComponent<DebugDropDown>();
        dropDown.dropDownRect = new Rect(310, 410, 100, 800);

        var dropdownData = new List<string>();

        // "Default" sits at index 0 so LookAtDefs[i] appears at index i + 1, matching the offset
        // in OnLookAtDefChanged.
        dropdownData.Add("Default");

        for (int i = 0; i < LookAtDefs.Length; i++)
        {
            dropdownData.Add(LookAtDefs[i].name);
        }

        dropDown.list = dropdownData.ToArray();
        dropDown.OnChanged = (name, index) => OnLookAtDefChanged(index);

        _dropDowns[(int)DropDowns.LookIkType] = dropDown;

        // ActivationState
        dropDown = gameObject.AddComponent<DebugDropDown>();
        dropDown.dropDownRect = new Rect(110, 10, 100, 800);
        // The dropdown index is cast straight back to ActivationState in
        // OnActivationsStateChanged.
        dropDown.list = Enum.GetNames(typeof(CharController.ActivationState));
        dropDown.OnChanged = (name, index) => OnActivationsStateChanged(index);

        _dropDowns[(int)DropDowns.ActivationType] = dropDown;

        for (int i = 0; i < _dropDowns.Length; i++)
        {
            // Copies the loop counter into a fresh local so each closure keeps its own dropdown
            // index; capturing i directly would leave every closure holding the final value.
            int index = i;
            _dropDowns[i].OnOpenClose = (opened) => OnDropDownOpenClose(index, opened);
            _dropDowns[i].OnReset = OnDropDownReset;
        }

        for(int i = 0; i < _dropDowns.Length; i++)
        {
            // The dropdowns start out matching this component's own enabled state.
            _dropDowns[i].enabled = enabled;
        }

        //Deactivate DebugCustomTest
        GetComponent<CustomCharTest>().enabled = false;
    }
    void OnEnable()
    {
        // Re-enabling the component shows the dropdowns again and respawns the first character.
        for (int i = 0; i < _dropDowns.Length; i++)
        {
            _dropDowns[i].enabled = true;
        }
        if (Characters.Length > 0)
        {
            UpdateCharacter(0);
        }
        
    }
    void OnDisable()
    {
        for (int i = 0; i < _dropDowns.Length; i++)
        {
            _dropDowns[i].enabled = false;
        }
    
        // Only the live instance is destroyed here; the animation-event copy is destroyed on the
        // next UpdateCharacter.
        Destroy(_currentCharacterInstance);
    }

    /// <summary>
    /// Restores selection on every dropdown, including any left disabled by OnDropDownOpenClose.
    /// </summary>
    private void OnDropDownReset()
    {
        for (int i = 0; i < _dropDowns.Length; i++)
        {
            _dropDowns[i].EnabledSelection = true;
        }
    }
    /// <summary>
    /// Opening a dropdown blocks selection on all the others, and closing it unblocks them; the
    /// dropdown that raised the event is never changed.
    /// </summary>
    private void OnDropDownOpenClose(int dropDownIndex, bool opened)
    {
        for (int i = 0; i < _dropDowns.Length; i++)
        {
            if (i != dropDownIndex)
            {
                _dropDowns[i].EnabledSelection = !opened;
            }
        }
    }
    /// <summary>
    /// Rebuilds the Parameters dropdown with an empty entry at index 0, then one entry per
    /// parameter. For parameters [A, B] the list is ["", A, B].
    /// </summary>
    public void AddParameters(List<CharacterBehaviorParam> parameters)
    {
        this.CharacterParams = parameters.ToArray();
        var dropdownData = new List<string>();

        dropdownData.Add(string.Empty);

        foreach (var item in CharacterParams)
        {
            dropdownData.Add(item.name);
        }

        _dropDowns[(int)DropDowns.Parameters].list = dropdownData.ToArray();
        _dropDowns[(int)DropDowns.Parameters].OnChanged = (name, index) => OnParamIndexSelected(index);
    }
    /// <summary>
    /// Index 0 is the empty entry and leaves BehaviorParams untouched. Otherwise the index is
    /// shifted down by one, so with [A, B] index 2 assigns B.
    /// </summary>
    private void OnParamIndexSelected(int index)
    {
        if (index > 0)
        {
            _charController.BehaviorParams = CharacterParams[index - 1];
        }
    }
    private void OnPostureIndexSelected(int index)
    {
        // After the posture changes, UpdateIdle rebuilds the gesture and posture lists for the
        // controller's new state.
        _charController.SetPostureIndex(index);
        UpdateIdle();
    }
    private void OnCharacterSelected(int characterIndex)
    {
        UpdateCharacter(characterIndex);

    }
    /// <summary>
    /// Activation state has changed
    /// </summary>
    /// <param name="index"></param>
    private void OnActivationsStateChanged(int index)
    {
        _charController.SetActivation((CharController.ActivationState)index);
    }

    /// <summary>
    /// Index 0 ("Default") clears the look-at definition; index n selects LookAtDefs[n - 1].
    /// </summary>
    private void OnLookAtDefChanged(int index)
    {
        if(index == 0)
        {
            _charController.SetLookAtDef(null);
        }
        else
        {
            _charController.SetLookAtDef(LookAtDefs[index - 1]);
        }
    }

    private void OnLookDirectionChanged(int index)
    {
        // Stored so UpdateTarget reapplies this direction together with the current target.
        _currentLookAtDirection = index;
        UpdateTarget();
    }

    /// <summary>
    /// Tears down the previous instance and its animation-event copy, then spawns Characters[index]
    /// and rebuilds every per-character dropdown. If that prefab slot is null, the old objects are
    /// still destroyed but nothing new is spawned.
    /// </summary>
    private void UpdateCharacter(int index)
    {
        if (_currentCharacterInstance)
        {
            if (_charController)
            {
                // Unsubscribes before destruction so the old controller keeps no reference to this
                // handler.
                _charController.OnEmotionChanged -= OnEmotionChanged;
            }
            Destroy(_currentCharacterInstance);
        }

        if (_animEventObj)
        {
            Destroy(_animEventObj);
        }

        if (Characters[index] != null)
        {
            _currentCharacterInstance = Instantiate(Characters[index]);
            _charController = _currentCharacterInstance.GetComponent<CharController>();
           
            // Desactivate the behaviour tree
            BehaviourTreeOwner BTOwner = _charController.GetComponent<BehaviourTreeOwner>(); 
            if (BTOwner)
            {
                // The behaviour tree stays off until the behaviour button in OnGUI turns it back
                // on and StartCharacterBT sends it the start event.
                BTOwner.enabled = false;
            }

            TestConvActor actor = _currentCharacterInstance.AddComponent<TestConvActor>();
            ConversationVoiceRecognizer voiceComponent = _currentCharacterInstance.AddComponent<ConversationVoiceRecognizer>();

            actor.VoiceRecognizer = voiceComponent;

            // The test actor, holding its own voice recognizer, is the only conversation actor
            // given to the controller.
            _charController.SetConversationActors(new IActor[] { actor });

            _faceFx = _currentCharacterInstance.GetComponent<CharacterFaceFx>();

            List<AnimationClip> AnimationClips = new List<AnimationClip>();

            if(_faceFx)
            {
                AnimationClips.AddRange(_faceFx.Conversations);
                AnimationClips.AddRange(_faceFx.EventAnimations);
            }
            
            // Size is clips plus FBC names plus one leading empty slot. For example, 3
            // conversations, 2 event animations and 4 FBC names give 10 entries: slot 0 is empty
            // and slots 1 to 9 hold names.
            _dropDowns[(int)DropDowns.Lines].list = new string[AnimationClips.Count + (_faceFx == null ? 0 : _faceFx.FBCNames.Length + 1)];
            _dropDowns[(int)DropDowns.Lines].OnChanged = (String name, int lineIndex) => OnConversationLineSelected(name);

            if (_dropDowns[(int)DropDowns.Lines].list.Length > 0)
            {
                _dropDowns[(int)DropDowns.Lines].list[0] = string.Empty;
            }
            else
            {
                // Without CharacterFaceFx the computed size is 0, so a single empty entry keeps
                // index 0 valid.
                _dropDowns[(int)DropDowns.Lines].list = new string[] { string.Empty };
            }

            List<string> clipNames = AnimationClips.Select(x => x.name).ToList();

            if (_faceFx)
            {
                clipNames.AddRange(_faceFx.FBCNames);
            }

            for (int i = 0; i < clipNames.Count; i++)
            {
                // Removes the first eight characters (the length of "Default_") whatever they are,
                // so "Default_Greeting" becomes "Greeting". A name shorter than eight characters
                // makes Substring throw. The stripped name is what OnConversationLineSelected
                // passes on.
                _dropDowns[(int)DropDowns.Lines].list[i + 1] = clipNames[i].Substring("Default_".Length);
            }

            //Init to default
            _dropDowns[(int)DropDowns.Lines].indexNumber = 0;

            if (_charController)
            {
                _charController.OnEmotionChanged += OnEmotionChanged;
            }

            if (_machine)
            {
                // A machine that is already spawned is pointed at the new character.
                _machine.SetCharacter(_charController);
            }

            _gazeAt = false;

            _charController.gameObject.AddComponent<VKMachineEventReceiver>();

            // Built from the prefab, not the live instance, so the copy does not inherit runtime
            // changes.
            CreateAnimEventEditObj(Characters[index]);

            CharacterBehaviorParam charParam = _charController.BehaviorParams;

            // Selects the dropdown entry for the character's own parameter asset. With [A, B] and
            // a character using B, IndexOf gives 1 and the index becomes 2. A parameter not in the
            // list gives -1 + 1 = 0, the empty entry.
            if(CharacterParams.Length > 0 && charParam)
            {
                List<CharacterBehaviorParam> parameterList = new List<CharacterBehaviorParam>(CharacterParams);

                _dropDowns[(int)DropDowns.Parameters].indexNumber = parameterList.IndexOf(charParam) + 1;
            }
            else
            {
                _dropDowns[(int)DropDowns.Parameters].indexNumber = 0;
            }

            // Applies the stored IK toggle, then the look direction and target, then fills the
            // idle lists, then moves the camera for the seated or standing state.
            SynchCharacter();
            UpdateTarget();
            UpdateIdle();
            UpdateCameraPosition();
        }
        // Asks Unity to free assets no longer referenced now that the previous instance has been
        // destroyed.
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Starts the assocaited character behaviour tree
    /// </summary>
    /// <returns></returns>
    IEnumerator StartCharacterBT()
    {
        // Ends at once if there is no controller or no BehaviourTreeOwner.
        if (_charController)
        {
            BehaviourTreeOwner BTOwner = _charController.GetComponent<BehaviourTreeOwner>();

            if (BTOwner)
            {
                // Sends "StartInteracting" only once the tree is running and a MessageRouter
                // component is present on the owner.
                yield return new WaitUntil(() => { return BTOwner.isRunning && BTOwner.GetComponent<ParadoxNotion.Services.MessageRouter>() != null; });

                BTOwner.SendEvent("StartInteracting");
            } 
        }
        
    }
    void Update()
    {
        if (_charController)
        {
            // Each frame the Postures selection is set from the controller's real posture, which
            // also overrides the reset to 0 that UpdateIdle performs.
            _dropDowns[(int)DropDowns.Postures].indexNumber = _charController.PostureIndex;
        }
    }

    private void CreateAnimEventEditObj(GameObject prefab)
    {
        // Instantiates a second copy of the prefab, renamed and tagged as a dummy, that only
        // carries clips and animation-event receivers.
        _animEventObj = GameObject.Instantiate(prefab);
        CharacterFaceFx faceFx = _animEventObj.GetComponent<CharacterFaceFx>();
        _animEventObj.name = prefab.name + "_AnimEventEd";

        _animEventObj.tag = "AnimEvent_Dummy";

        var AnimationClips = new List<AnimationClip>();

        if (faceFx)
        {
            AnimationClips.AddRange(faceFx.Conversations);
            AnimationClips.AddRange(faceFx.EventAnimations);
        }

        // A legacy Animation component holds the conversation and event clips, each keyed by its
        // own name.
        Animation animComponent = _animEventObj.AddComponent<Animation>();

        foreach (AnimationClip clip in AnimationClips)
        {
            animComponent.AddClip(clip, clip.name);
        }

        // GetComponent(type) returns one match per type, so only the first component of each
        // listed type (for example one Collider) is destroyed. Destroy takes effect at the end of
        // the frame.
        Type[] behavioursToDestroy = new Type[]
        {
            typeof(CharacterFaceFx),
            typeof(FaceFxSkin),
            typeof(CharacterBehaviour),
            typeof(Animator),
            typeof(SayRandomStuff),
            typeof(Collider),
            typeof(CharController),
            typeof(BehaviourTreeOwner),
            typeof(Blackboard)
        };

        foreach (Type type in behavioursToDestroy)
        {
            var comp = _animEventObj.GetComponent(type);
            if (comp)
            {
                Destroy(comp);
            }
        }

        // The two event receivers are added only when the copy does not already have them.
        if (!_animEventObj.GetComponent<CharAnimEvReciever>())
        {
            _animEventObj.AddComponent<CharAnimEvReciever>();
        }

        if (!_animEventObj.GetComponent<VKAnimEvReceiver>())
        {
            _animEventObj.AddComponent<VKAnimEvReceiver>();
        }

        Animation animcomp = _animEventObj.GetComponent<Animation>();

        if (animcomp)
        {
            // Clips are gathered from the AnimationState enumeration first and removed in a second
            // loop, so the collection is not modified while it is being enumerated.
            System.Collections.IEnumerator animenum = animcomp.GetEnumerator();
            List<AnimationClip> clipsToRemove = new List<AnimationClip>();
            while (animenum.MoveNext())
            {
                AnimationState curstate = animenum.Current as AnimationState;
                clipsToRemove.Add(curstate.clip);
            }

            foreach (var clip in clipsToRemove)
            {
                animcomp.RemoveClip(clip);
            }

            // add the full body conversations
            AnimationClips.ForEach((AnimationClip x) => animcomp.AddClip(x, x.name)); 
        }

        // Clear unused information
        for (int i = 0; i < _animEventObj.transform.childCount; i++)
        {
            // Deactivates each direct child of the copy; the root stays active.
            _animEventObj.transform.GetChild(i).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Update the availability of the idle gesture and postures related to the lookIK
    /// </summary>
    private void UpdateIdle()
    {
        //Idle gesture
        var idleCount = _charController.GetLastAvailableIdleGestureIndex() + 1;

        List<string> idleGestures = new List<string>();
        for (int i = 0; i < idleCount; i++)
        {
            idleGestures.Add(string.Format("Idle:{0}", i));
        }

        // The posture loop below uses <= because this is a last index, so a last index of 2 gives
        // three postures.
        _lastPostureIndex = _charController.GetLastAvailablePostureIndex();

        // An empty list is replaced with one empty entry so the dropdown always has an item at
        // index 0.
        _dropDowns[(int)DropDowns.Gestures].list = idleGestures.Count > 0 ? idleGestures.ToArray() : new string[] { string.Empty } ;
        _dropDowns[(int)DropDowns.Gestures].indexNumber = 0;

        //Idle head gesture 
        var headGestureCount = _charController.GetLastAvailableHeadGestureIndex() + 1;
        List<string> headGestures = new List<string>();
        for (int i = 0; i < headGestureCount; i++)
        {
            headGestures.Add(string.Format("Gesture:{0}", i));
        }

        _dropDowns[(int)DropDowns.HeadGestures].list = headGestures.Count > 0 ? headGestures.ToArray() : new string[] { string.Empty }; ;
        _dropDowns[(int)DropDowns.HeadGestures].indexNumber = 0;

        // Postures
        List<string> postures = new List<string>();

        for(int i = 0; i <= _lastPostureIndex; i++)
        {
            postures.Add(string.Format("Posture:{0}", i));
        }

        _dropDowns[(int)DropDowns.Postures].list = postures.Count > 0 ? postures.ToArray() : new string[] { string.Empty };
        _dropDowns[(int)DropDowns.Postures].indexNumber = 0;
    }

    private void SynchCharacter()
    {
        // Reapplies the harness's stored IK toggle, so the setting carries over when the character
        // is switched.
        _charController.UseLookIK = _ikActive;
    }
    private void OnConversationLineSelected(string line)
    {
        // The completion callback clears current_line whether or not the line was aborted.
        _charController.PlayConversationLine(line, (aborted) => OnConversationLineFinished(line));

        current_line = line;

        if(OnLineSelected != null)
        {
            OnLineSelected(line);
        }
    }

    /// <summary>
    /// The line and aborted arguments are ignored; only the current-line marker is reset.
    /// </summary>
    private void OnConversationLineFinished(string line)
    {
        current_line = string.Empty;
    }
    private void UpdateCameraPosition()
    {
        // Always starts from the stored original position, so toggling between seated and standing
        // never drifts. A seated character lowers the camera by 0.30, so an original y of 1.6
        // becomes 1.3.
        Vector3 v = _camOrigPos;
        var sit = _charController.IsSeated;
        if(sit)
        {
            v.y -= 0.30f; 
        }
        Camera.main.transform.position = v; 
    }

    /// <summary>
    /// Finds the new emotion's position in emotions so the emotion button label follows changes
    /// made by the controller. If the value is not found, the index stays unchanged.
    /// </summary>
    private void OnEmotionChanged(CharController.ConversationEmotion newEmotion)
    {
        int index = 0;
        foreach(CharController.ConversationEmotion emotion in emotions)
        {
            if(emotion == newEmotion)
            {
                _currentEmotionIndex = index;
                break;
            }
            index++;
        }
    }

    /// <summary>
    /// IMGUI redraws every button on each GUI event, and GUI.Button returns true only on the event
    /// where it is clicked. Nothing is drawn until a character exists.
    /// </summary>
    void OnGUI()
    {
        if (!_charController)
        {
            return;
        }
        
        // Captured before any button runs, so the IK button label shows the state at the start of
        // this pass.
        var currIkState = _charController.UseLookIK;

        if (GUI.Button(new Rect(450, 20, 30, 25), "@"))
        {
            _charController.SetIdleGesture(_dropDowns[(int)DropDowns.Gestures].indexNumber);
        }

        if (GUI.Button(new Rect(450, 45, 30, 25), "@"))
        {
            _charController.SetIdleHeadGesture(_dropDowns[(int)DropDowns.HeadGestures].indexNumber);
        }

        if (GUI.Button(new Rect(780, 20, 30, 25), "@"))
        {
            // Replays the selected Lines entry; index 0 passes the empty string.
            OnConversationLineSelected(_dropDowns[(int)DropDowns.Lines].list[_dropDowns[(int)DropDowns.Lines].indexNumber]);
        }

        // Character actor related buttons
        bool convstate = inconversation;
        IActor convActor = _charController.GetComponent<IActor>();

        if (convActor != null)
        {
            // The actor component's state takes priority; the local inconversation flag is used
            // only when there is no IActor.
            convstate = convActor.InConversation;
        }

        CharacterBehaviour charBehaviour = _charController.GetComponent<CharacterBehaviour>();

        if (charBehaviour)
        {
            bool behaviorActive = charBehaviour.BehaviorActive;

            if (GUI.Button(new Rect(10, 210, 100, 100), behaviorActive ? "Running \r\n Behaviour" : "Not Running \r\n Behaviour"))
            {
                behaviorActive = !behaviorActive;

                // Toggling always cancels a pending start coroutine. Turning the behaviour on
                // assigns DefaultBehaviour when the owner has no tree, then waits for the tree
                // before sending the start event.
                charBehaviour.ActivateBehavior(behaviorActive);

                if(_StartCharacterBT != null)
                {
                    StopCoroutine(_StartCharacterBT);
                }

                if (behaviorActive)
                {
                    var BTOwner = _charController.gameObject.GetComponent<BehaviourTreeOwner>();
                    if (BTOwner && !BTOwner.behaviour)
                    {
                        BTOwner.behaviour = DefaultBehaviour;
                    }
                    _StartCharacterBT = StartCoroutine(StartCharacterBT());
                }
            } 

            if (GUI.Button(new Rect(110, 210, 100, 100), inconversation ? "In \r\n Conversation" : "Not In \r\n Conversation"))
            {
                
                // The new state is the opposite of the actor's current state. The label, however,
                // shows the local flag that this assignment updates.
                inconversation = !convstate;

                if (convActor != null)
                {
                    if (inconversation)
                    {
                        convActor.EnterConversation(false);
                    }
                    else
                    {
                        convActor.ExitConversation();
                    }
                }
            }
            bool inPlayerNode = charBehaviour.InPlayerNode;

            if (GUI.Button(new Rect(210, 210, 100, 100), string.Format((inPlayerNode ? "In Node" : "Not in Node"))))
            {
                

                // Sends player-enter or player-exit depending on whether the behaviour reports
                // being in the player node.
                if (!inPlayerNode)
                {
                    charBehaviour.OnPlayerEnter();
                }
                else
                {
                    charBehaviour.OnPlayerExit();
                }
            }

            // Debugging Voice recognition
            if (GUI.Button(new Rect(10, 310, 100, 100), "StartRec"))
            {
                // Starts recognition on the first IActor component found on the live instance.
                IActor recogActor = _currentCharacterInstance.GetComponent<IActor>();
                recogActor.VoiceRecognizer.StartRecognition(recogActor);
            }

            // Refresh animator
            if (GUI.Button(new Rect(110, 310, 100, 100), "Refresh\r\nAnimator"))
            {
                // After the controller re-evaluates animator support, the idle lists are rebuilt
                // to match what it now reports.
                _charController.EvaluateAnimatorSupport();
                UpdateIdle();
            }
        }
        // Change Emotion 
        if (GUI.Button(new Rect(10, 110, 100, 100), emotions[_currentEmotionIndex].ToString()))
        {
            // Steps through emotions and wraps to the first one; with four emotions, index 3 moves
            // to 0.
            _currentEmotionIndex += 1;
            if (_currentEmotionIndex >= emotions.Length)
            {
                _currentEmotionIndex = 0;
            }
            _charController.SetEmotion(emotions[_currentEmotionIndex]);
        }

        // Change Emotion amount
        if (GUI.Button(new Rect(110, 110, 45, 100), "-"))
        {
            // Steps of 0.5 are clamped to the range 0 to 1, so presses go 0, 0.5, 1 and stop.
            _charController.EmotionAmount = Mathf.Max(0, _charController.EmotionAmount - 0.5f);
        }

        if (GUI.Button(new Rect(165, 110, 45, 100), "+"))
        {
            _charController.EmotionAmount = Mathf.Min(1, _charController.EmotionAmount + 0.5f);
        }

        if (GUI.Button(new Rect(210, 110, 100, 100), "Blink"))
        {
            _charController.Blink(10, 1f);
        }

        // Character seating state
        var seated = _charController.IsSeated;

        if(GUI.Button(new Rect(110, 10, 100, 100), seated ? "Seated" : "Standing"))
        {
            // After flipping the seated state, the posture is reset to the name-based default,
            // then the camera and idle lists are refreshed.
            _charController.SetSeated(!seated);

            _charController.SetPostureIndex(GetCharacterDefaultPosture(_charController.gameObject.name));

            UpdateCameraPosition();
            UpdateIdle();
        }

        if (GUI.Button(new Rect(210, 10, 100, 100), "Stop"))
        {
            _charController.StopConversationLine();
        }

        if (GUI.Button(new Rect(210, 310, 100, 100), _gazeAt ? "Gazing" : "Not Gazeing"))
        {
            _gazeAt = !_gazeAt;
            if(_gazeAt)
            {
                // Gaze enter and exit are sent with a null argument.
                _charController.GetComponent<CharacterBehaviour>().OnGazeEnter(null);
            }
            else
            {
                _charController.GetComponent<CharacterBehaviour>().OnGazeExit(null);
            }
        }

        if (MachinePrefab)
        {
            // Acts as one toggle: "Machine On" shows while no machine exists, and pressing it
            // spawns the machine under MachinePos, binds it to the character and sets its eye
            // focus.
            if (GUI.Button(new Rect(1110, 10, 100, 100), _machine == null ? "Machine On" : "Machine Off"))
            {
                if (_machine)
                {
                    Destroy(_machine.gameObject);
                }
                else
                {
                    var machineobj = Instantiate(MachinePrefab, MachinePos);

                    if (machineobj)
                    {
                        _machine = machineobj.GetComponent<VKMachineController>();
                        _machine.SetCharacter(_charController);
                        _machine.SetEyeFocusTransform(MachineEyeFocus.position, 0.3f);
                    }

                }
            }
        }

        if (GUI.Button(new Rect(10, 410, 100, 100), currIkState ? "IK Activated" : "IK Deactivated"))
        {
            // The new state is the inverse of the controller's live value and is stored in
            // _ikActive so SynchCharacter applies it to the next character.
            _ikActive = !_charController.UseLookIK;
            _charController.UseLookIK = _ikActive;
        }

        if (GUI.Button(new Rect(10, 510, 30, 100), "<<"))
        {
            // Wraps below zero to the last target. Starting from -1 (no target) this reaches the
            // camera; for example, with three targets plus the camera it jumps to index 3.
            _currentTarget--;
            if(_currentTarget < 0)
            {
                _currentTarget = Targets.Length - 1;
            }
            UpdateTarget();

        }
        if (GUI.Button(new Rect(40, 510, 35, 100), "0"))
        {
            // -1 clears the look target (UpdateTarget passes null).
            _currentTarget = -1;
            UpdateTarget();
        }
        if (GUI.Button(new Rect(75, 510, 30, 100), ">>"))
        {
            // Wraps past the end back to index 0; from -1 the first press selects index 0.
            _currentTarget++;
            if (_currentTarget >= Targets.Length)
            {
                _currentTarget = 0;
            }
            UpdateTarget();
        }
            
        // Test
        if (GUI.Button(new Rect(110, 510, 100, 100), "Add Speaker"))
        {
            // Toggles a second character. Adding one registers it as an interaction character;
            // removing it destroys it and clears the speaking flag.
            if (!_speaker)
            {
                GameObject speaker = Instantiate(SpeakerPrefab, SpeakerPos.position, SpeakerPos.rotation);
                _speaker = speaker.GetComponent<CharController>();
                _charController.AddInteractionCharacter(_speaker, false);
            }
            else
            {
                Destroy(_speaker.gameObject);
                _speaker = null;
                _speakerSpeaking = false;
            }
        }
        if (GUI.Button(new Rect(210, 510, 100, 100), "Speaker speak"))
        {
            if (_speaker)
            {
                // Alternates between start-speak and stop-speak notifications to the current
                // character.
                if (_speakerSpeaking)
                {
                    _charController.OnOtherCharacterStopSpeak(_speaker);
                    _speakerSpeaking = false;
                }
                else
                {
                    _charController.OnOtherCharacterStartSpeak(_speaker);
                    _speakerSpeaking = true;
                }
            }
        }

        // Machine Controllers
        if (_machine)
        {
            // Machine buttons appear in stages: the activation toggle only before the machine
            // starts, the run toggle only while it is activated, and the eye and blur toggles only
            // while it runs.
            if(!_machine.Started)
            {
                if (GUI.Button(new Rect(1110, 110, 100, 100), _machine.Activated ? "Activated" : "Deactivated"))
                {
                    _machine.Activate(!_machine.Activated);
                }
            }

            if(_machine.Activated)
            {
                if (GUI.Button(new Rect(1110, 210, 100, 100), _machine.Started ? "Running" : "Not Running"))
                {
                    _machine.StartMachine(!_machine.Started);
                }
            }

            if(_machine.Started)
            {
                if (GUI.Button(new Rect(1210, 10, 100, 100), _machine.EyeAgitaded ? "Agitated" : "Idle"))
                {
                    _machine.EyeAgitaded = !_machine.EyeAgitaded;
                }

                if (GUI.Button(new Rect(1210, 210, 100, 100), _machine.DisplayBlur ? "Blur" : "Sharp"))
                {
                    _machine.DisplayBlur = !_machine.DisplayBlur;
                }
            }
        }


        // Enum, Bool and Behaviour state
        string currentBehaviourState = "Behavior Deactivated";
        // Shows the behaviour state only while a CharacterBehaviour exists and is active;
        // otherwise shows the "Behavior Deactivated" text.
        if(charBehaviour && charBehaviour.BehaviorActive)
        {
            currentBehaviourState = string.Format("State: {0}", _charController.GetComponent<CharacterBehaviour>().CurrentState);
        }

        GUI.Label(new Rect(150, 630, 200, 100), currentBehaviourState);
        GUI.Label(new Rect(150, 650, 200, 100), (_charController.IsBehaviorBusy ? "Busy" : "Not Busy"));
        GUI.Label(new Rect(150, 670, 200, 100), string.Format("Posture:{0}", _charController.PostureIndex.ToString()));
    }

    /// <summary>
    /// Logs the finished line and its aborted flag.
    /// </summary>
    void BoxSoundPlayed(string line, bool aborted)
    {
        Debug.LogFormat("Finised playing line: {0} aborted: {1}", line, aborted);
    }

    void UpdateTarget()
    {
        if(_charController)
        { 
            _charController.SetLookDirection((CharController.LookDirection)_currentLookAtDirection);
            // A target index of -1 maps to a null look target; any other value indexes Targets.
            _charController.SetLookTarget(_currentTarget == -1 ? null : Targets[_currentTarget]);
        }
    }

    private int GetCharacterDefaultPosture(string instanceName)
    {
        // Matches Unity's "(Clone)" suffix on instantiated objects: "Chef(Clone)" gets posture 1
        // and every other name gets 0.
        switch(instanceName)
        {
            case "Chef(Clone)":
                return 1;
            default:
                return 0;   
        }

    }

}
