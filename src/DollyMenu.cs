/*
 * Runs an in-game menu through four states. OpenMenu and CloseMenu set the Opening or Closing
 * state and the Animator's Open bool, then restart one coroutine that lerps the main camera's
 * parent scale and a background renderer's alpha. The Closed and Open states are set in
 * OnCloseAnimationFinished and OnOpenAnimationFinished. Opening also points the raycaster at the
 * menu layer mask, while closing restores the interactable mask. Each scene load closes the menu
 * at once and, from a list of scene names, decides whether it may open.
 */
using Syritro;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using App = DollyApp;

public class DollyMenu : MonoBehaviour
{
    public enum MenuState
    {
        Closing,
        Closed,
        Opening,
        Open
    }

    public delegate void OnStateChangedDelegate(MenuState currentState, MenuState previousState);

    [SerializeField]
    private GameObject _menu = null;
    [SerializeField]
    private Animator _animator = null;
    [SerializeField]
    private Renderer _backgroundRenderer = null;
    [SerializeField]
    private Camera _menuCamera = null;
    [SerializeField, Range(0.0f, 1.0f)]
    private float _backgroundMaxAlpha = 0.5f;
    [SerializeField]
    private float _backgroundLerpTime = 0.2f;
    public MenuTool MenuTool;
    [SerializeField]
    private List<string> _disabledScenes = new List<string>();
    [SerializeField]
    private DollyGvrPointerPhysicsRaycaster _raycaster;

    private MaterialPropertyBlock _materialPropertyBlock;
    private int _colorId;
    private bool _canUseMenu = true;
    private float _backgroundAlpha;
    private MenuState _currentState = MenuState.Closed;
    /// <summary>
    /// Set in Start after _camParent is found; until then CloseMenuImmediate does nothing, which
    /// covers scene loads reported between OnEnable and Start.
    /// </summary>
    private bool _menuLoaded;
    private int _animatorOpenId;
    private Transform _camParent;
    /// <summary>
    /// Handle of the lerp coroutine, stopped before a new one starts so two lerps never write scale
    /// and alpha at the same time.
    /// </summary>
    private Coroutine _setIPDRoutine;

    public event OnStateChangedDelegate OnStateChanged;
    public MenuState CurrentState
    {
        get { return _currentState; }
        private set
        {
            if (_currentState == value)
                return;

            var previousState = _currentState;
            _currentState = value;
            OnStateChanged?.Invoke(_currentState, previousState);
        }
    }

    public void OpenMenu()
    {
        // Does nothing while already open or opening, or while the loaded scene is in
        // _disabledScenes.
        if (CurrentState == MenuState.Open || CurrentState == MenuState.Opening || !_canUseMenu)
            return;

        MenuTool.SetAsCurrentTool();
        _menuCamera.enabled = true;
        _raycaster.eventMask = Layers.MenuMask;
        CurrentState = MenuState.Opening;
        _menu.SetActive(true);
        _backgroundRenderer.enabled = true;
        RepositionMenu();
        _animator.SetBool(_animatorOpenId, true);

        if (_setIPDRoutine != null)
        {
            StopCoroutine(_setIPDRoutine);
        }
        // Target 0 shrinks the camera parent to zero scale and fades the background up to
        // _backgroundMaxAlpha; target 1 restores unit scale and alpha 0.
        _setIPDRoutine = StartCoroutine(SetBackgroundAndIPDRoutine(0.0f));
    }

    public void CloseMenu()
    {
        if (CurrentState == MenuState.Closed || CurrentState == MenuState.Closing)
            return;

        CurrentState = MenuState.Closing;
        // The click listener added in OnOpenAnimationFinished is removed as soon as closing
        // starts.
        RemoveListeners();
        _animator.SetBool(_animatorOpenId, false);
        MenuTool.RemoveTool();

        if (_setIPDRoutine != null)
        {
            StopCoroutine(_setIPDRoutine);
        }
        _setIPDRoutine = StartCoroutine(SetBackgroundAndIPDRoutine(1.0f));
    }

    /// <summary>
    /// Skips the animation and the lerp: it stops the coroutine, restores unit camera scale and
    /// applies the closed state directly.
    /// </summary>
    public void CloseMenuImmediate()
    {
        if (!_menuLoaded) return;
        if (_setIPDRoutine != null)
        {
            StopCoroutine(_setIPDRoutine);
        }
        _animator.SetBool(_animatorOpenId, false);
        _camParent.localScale = Vector3.one;
        OnCloseAnimationFinished();
    }

    private void Awake()
    {
        _materialPropertyBlock = new MaterialPropertyBlock();
        _colorId = Shader.PropertyToID("_Color");
        _animatorOpenId = Animator.StringToHash("Open");
    }

    private void Start()
    {
        // Requires a main camera with a parent; with none, _camParent stays null.
        _camParent = GetCameraParent();
        _menuLoaded = true;
        CloseMenuImmediate();
    }

    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void Update()
    {
        if (GvrControllerInput.Recentered)
            StartCoroutine(RepsositionMenuDelayed());
    }

    /// <summary>
    /// Waits one frame, so RepositionMenu reads the camera pose of the following frame.
    /// </summary>
    private IEnumerator RepsositionMenuDelayed()
    {
        yield return null;
        RepositionMenu();
    }

    /// <summary>
    /// Example: a camera rotation of (30, 90, 5) in Euler degrees gives the menu (0, 90, 0),
    /// keeping the view's heading while staying upright.
    /// </summary>
    private void RepositionMenu()
    {
        Camera cam = Camera.main;
        Vector3 camPos = cam.transform.position;
        Transform camParent = cam.transform.parent;
        Transform menuCamParent = _menuCamera.transform.parent;
        menuCamParent.position = camParent.position;
        menuCamParent.rotation = camParent.rotation;

        Vector3 camRot = cam.transform.rotation.eulerAngles;
        camRot.x = 0.0f;
        camRot.z = 0.0f;
        Quaternion menuRot = Quaternion.Euler(camRot);

        _menu.transform.position = camPos;
        _menu.transform.rotation = menuRot;
    }

    private IEnumerator SetBackgroundAndIPDRoutine(float targetIpd)
    {
        // Example with _backgroundLerpTime 0.2 and 0.08 s frames: t runs 0.4, 0.8, 1.2; Lerp
        // clamps 1.2 to 1, so the last frame lands on the target and the loop then exits at 0.24.
        Vector3 targetScale = new Vector3(targetIpd, targetIpd, targetIpd);
        float alphaTarget = (1.0f - targetIpd) * _backgroundMaxAlpha; // values are reversed so that we get the correct lerping

        Color color = _backgroundRenderer.sharedMaterial.color;

        float currentTime = 0.0f;
        // Start values are read when the coroutine begins, so a reversal mid-transition continues
        // from the current scale and alpha.
        Vector3 originScale = _camParent.localScale;
        float originAlpha = _backgroundAlpha;

        while (currentTime <= _backgroundLerpTime)
        {
            currentTime += Time.deltaTime;
            float t = currentTime / _backgroundLerpTime;

            _camParent.localScale = Vector3.Lerp(originScale, targetScale, t);
            _backgroundAlpha = Mathf.Lerp(originAlpha, alphaTarget, t);
            if (_backgroundAlpha < 0.01f)
                _backgroundAlpha = 0.0f;
            color.a = _backgroundAlpha;

            // A property block overrides the colour on this renderer only and leaves the shared
            // material unchanged; only the alpha differs from the material's colour.
            _backgroundRenderer.GetPropertyBlock(_materialPropertyBlock);
            _materialPropertyBlock.SetColor(_colorId, color);
            _backgroundRenderer.SetPropertyBlock(_materialPropertyBlock);

            _backgroundRenderer.transform.position = Camera.main.transform.position;

            yield return null;
        }
        _setIPDRoutine = null;
    }

    /// <summary>
    /// When the camera's parent has other children, a new CameraParent object is inserted between
    /// them, so scaling _camParent affects only the camera.
    /// </summary>
    private Transform GetCameraParent()
    {
        var cam = Camera.main;
        if (cam == null)
            return null;

        var camParent = cam.transform.parent;
        if (camParent == null)
            return null;

        if (camParent.childCount > 1)
        {
            var go = new GameObject("CameraParent");
            go.transform.SetParent(camParent, false);
            cam.transform.SetParent(go.transform, false);

            camParent = go.transform;
        }
        return camParent;
    }

    private void OnCloseAnimationFinished()
    {
        _menu.SetActive(false);
        _backgroundRenderer.enabled = false;
        _menuCamera.enabled = false;
        _raycaster.eventMask = Layers.InteractableLayerMask;
        CurrentState = MenuState.Closed;
    }

    private void OnOpenAnimationFinished()
    {
        CurrentState = MenuState.Open;
        AddListeners();
    }

    private void AddListeners()
    {
        App.Instance.GlobalEventHandler.DefaultPointerClick.AddListener(OnPointerClick);
    }

    private void RemoveListeners()
    {
        App.Instance.GlobalEventHandler.DefaultPointerClick.RemoveListener(OnPointerClick);
    }

    /// <summary>
    /// A click with nothing under the pointer closes the menu.
    /// </summary>
    private void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.pointerCurrentRaycast.gameObject == null)
            CloseMenu();
    }

    /// <summary>
    /// Every scene load closes the menu immediately, whether or not the scene is in the disabled
    /// list.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (_disabledScenes.Contains(scene.name))
        {
            _canUseMenu = false;
        }
        else
        {
            _canUseMenu = true;
        }
        CloseMenuImmediate();
    }
}
