/*
 * Drives the test machine's and the eye's animators from the engine's calls. Activate and
 * StartMachine start a coroutine only when the request differs from the current flag; the
 * coroutine fires a trigger and waits for the named animator state before setting the flag, and
 * stopping also clears the active flag. Once the machine has started, Update checks whether the
 * assigned character's left eye is inside a focus box and fires static when the eye leaves it.
 * Each of that character's blinks briefly blurs the display.
 */
using System.Collections;
using UnityEngine;

public class VKMachineController : MonoBehaviour
{
    [SerializeField] private Animator Machine;
    [SerializeField] private Animator Eye;

    [SerializeField] private Material EyeDisplayMaterial;
    [SerializeField] private Material DefaultDisplayMaterial;

    [SerializeField] private MeshRenderer EyeDisplay;

    CharController _charController;
    Transform _charEye;
    /// <summary>
    /// Set by SetEyeFocusTransform with size as the half-extent, so a size of 0.1 gives a box 0.2
    /// wide on each axis.
    /// </summary>
    Bounds _validEyeBound;
    Transform _characterEye;

    bool _machineActive = false;
    bool _machineStarted = false;
    bool _eyeAgitated = false;
    bool _displayBlur = false;
    bool _subjectEyeVisible = false;

    VUStateMachine _vuStateMachine;

    private void Start()
    {
        _vuStateMachine = new VUStateMachine(Machine);
    }

    public bool SubjectEyeVisible
    {
        get => _subjectEyeVisible;
    }
    
    public bool Activated
    {
        get => _machineActive;
    }

    public bool Started
    {
        get => _machineStarted;
    }

    public bool EyeAgitaded
    {
        get => _eyeAgitated;
        set
        {
            if(value != _eyeAgitated)
            {
                _eyeAgitated = value;
                Eye.SetBool("Aggitated", _eyeAgitated);
            }
        }
    }

    public bool DisplayBlur
    {
        get => _displayBlur;
        set
        {
            if(value != _displayBlur)
            {
                _displayBlur = value;
                Machine.SetBool("DisplayBlur", _displayBlur);
            }
        }
    }

    public IEnumerator SetActive(bool activate)
    {
        Machine.SetTrigger(activate ? "Activate" : "Deactivate");
        // Activated keeps its old value until the base layer reaches the named state.
        yield return new WaitUntil(() => Machine.GetCurrentAnimatorStateInfo(0).IsName(activate ? "VK_Machine_Activated" : "VK_Machine_Deactivated"));
        _machineActive = activate;
    }

    public IEnumerator SetStart(bool start)
    {
        Machine.SetTrigger(start ? "Start" : "Stop");
        // When stopping, the default material is applied before the wait; when starting, the eye
        // material is applied only after the running state is reached. The colour is written to
        // the shared material, so other renderers using that material change too.
        if(!start)
        {
            EyeDisplay.sharedMaterial = DefaultDisplayMaterial;
            EyeDisplay.sharedMaterial.color = Color.white;
        }
        yield return new WaitUntil(() => Machine.GetCurrentAnimatorStateInfo(0).IsName(start ? "VK_Machine_Running" : "VK_Machine_Deactivated"));
        if(start)
        {
            EyeDisplay.sharedMaterial = EyeDisplayMaterial;
            EyeDisplay.sharedMaterial.color = Color.white;
        }
        _machineStarted = start;
        if(!start)
        {
            // Deactivate the machine if we stop it.
            _machineActive = false;
        }
    }

    public void Activate(bool activate)
    {
        if(activate != _machineActive)
        {
            StartCoroutine(SetActive(activate));
        }
    }

    public void StartMachine(bool start)
    {
        if(start != _machineStarted)
        {
            StartCoroutine(SetStart(start));
        }
    }

    public void SetEyeFocusTransform(Vector3 focusPos, float size)
    {
        _validEyeBound.center = focusPos;
        _validEyeBound.extents = new Vector3(size, size, size);
    }

    public void SetCharacter(CharController charController)
    {
        // Unhooks the previous character's blink event first so only one character drives blinks;
        // passing null, as OnDestroy does, just detaches.
        if(_charController)
        {
            _charController.OnBlinkCb -= OnBlink;
            _charEye = null;
        }

        _charController = charController;

        if(_charController)
        {
            _charController.OnBlinkCb += OnBlink;
            // Left eye bone of the character's humanoid Animator, tested against the focus box
            // each frame.
            _charEye = _charController.GetComponent<Animator>().GetBoneTransform(HumanBodyBones.LeftEye);
        }
    }

    private void OnDestroy()
    {
        SetCharacter(null);
    }

    void OnBlink()
    {
        Eye.SetTrigger("Blink");
        // Overlapping blinks share one flag, so the first 1.2-second timer to expire clears the
        // blur.
        StartCoroutine(TemporaryBlinkBlur());
    }

    IEnumerator TemporaryBlinkBlur()
    {
        this.DisplayBlur = true;
        yield return new WaitForSeconds(1.2f);
        this.DisplayBlur = false;
    }

    private void Update()
    {
        if(!_charEye || !this.Started)
        {
            return;
        }
        bool subjectEyeAtEyeboard = _validEyeBound.Contains(_charEye.transform.position);
        // Reacts only to transitions, so static fires once when the eye leaves the box rather than
        // on every frame it stays out.
        if(subjectEyeAtEyeboard != _subjectEyeVisible)
        {
            _subjectEyeVisible = subjectEyeAtEyeboard;
            if(!subjectEyeAtEyeboard)
            {
                this.TriggerStatic();
            }
        }
    }

    public void SetDetect(bool detect)
    {
        Machine.SetBool("Detect", detect);
        Eye.SetBool("Detect", detect);
    }

    public void TriggerStatic()
    {
        Machine.SetTrigger("Static");
    }

    public void SetVUMeter(VUStateMachine.VUState state)
    {
        _vuStateMachine.ChangeState(state);
    }

    public void ReceivedInput()
    {
        Machine.SetTrigger("ReceivedInput");
    }
}
