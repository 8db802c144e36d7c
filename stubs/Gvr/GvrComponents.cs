// Stand-in for the Google VR SDK's components and services: the controller visual and arm model bases, a video texture that plays nothing but keeps time, the permissions requester and the emulator config, answering as the host set them.
using System;
using System.Linq;
using Stubs;
using UnityEngine;

public interface IGvrArmModelReceiver
{
    GvrBaseArmModel ArmModel { get; set; }
}

public abstract class GvrBaseArmModel : MonoBehaviour
{
    public abstract Vector3 ControllerPositionFromHead { get; }
    public abstract Quaternion ControllerRotationFromHead { get; }
}

public class GvrControllerVisual : MonoBehaviour, IGvrArmModelReceiver
{
    public GvrBaseArmModel ArmModel { get; set; }

    protected virtual void Awake() { }
    protected virtual void OnEnable() { GvrControllerInput.OnPostControllerInputUpdated += OnPostControllerInputUpdated; }
    protected virtual void OnDisable() { GvrControllerInput.OnPostControllerInputUpdated -= OnPostControllerInputUpdated; }
    private void OnPostControllerInputUpdated() { OnVisualUpdate(); }

    /// <summary>
    /// Empty in this stub: touch and button presses never change how the controller looks, unlike
    /// the Google VR SDK, whose controller visual updates its materials here.
    /// </summary>
    public virtual void OnVisualUpdate(bool updateImmediately = false) { }
}

public class GvrVideoPlayerTexture : MonoBehaviour
{
    public enum VideoPlayerState { Idle, Preparing, Ready, Ended }

    public string videoURL;
    [NonSerialized] private long _duration;
    [NonSerialized] private double _position;
    [NonSerialized] private bool _playing;
    [NonSerialized] private VideoPlayerState _state;

    public VideoPlayerState PlayerState => _state;
    public long VideoDuration => _state == VideoPlayerState.Idle ? 0 : _duration;
    public long CurrentPosition => (long)_position;

    public void Init()
    {
        _playing = false;
        _position = 0;
        var url = videoURL ?? "";
        var entry = GvrHost.VideoDurations.FirstOrDefault(p => url == p.Key || url.EndsWith(p.Key, StringComparison.Ordinal));
        _duration = entry.Key != null ? entry.Value : 0;
        _state = entry.Key != null ? VideoPlayerState.Preparing : VideoPlayerState.Idle;
    }

    public bool Play()
    {
        _playing = _state == VideoPlayerState.Ready;
        return _playing;
    }

    public bool Pause()
    {
        if (_state != VideoPlayerState.Ready) return false;
        _playing = false;
        return true;
    }

    private void Update()
    {
        if (_state == VideoPlayerState.Preparing) _state = VideoPlayerState.Ready;
        else if (_playing)
        {
            _position = Math.Min(_position + Time.unscaledDeltaTime * 1000.0, _duration);
            if (_position < _duration) return;
            _playing = false;
            _state = VideoPlayerState.Ended;
        }
    }
}

public class GvrPermissionsRequester
{
    public class PermissionStatus
    {
        public PermissionStatus(string name, bool granted) { Name = name; Granted = granted; }
        public string Name { get; }
        public bool Granted { get; }
    }

    private static GvrPermissionsRequester _instance;

    public static GvrPermissionsRequester Instance => _instance ?? (_instance = new GvrPermissionsRequester());

    public bool IsPermissionGranted(string permission) => GvrHost.GrantedPermissions.Contains(permission);

    /// <summary>
    /// The callback runs at once, with each permission answered from GvrHost.GrantedPermissions; on
    /// a device the SDK asks the user and calls back later.
    /// </summary>
    public void RequestPermissions(string[] permissionArray, Action<PermissionStatus[]> callback)
    {
        GvrHost.PermissionRequests.Add(permissionArray.ToArray());
        callback?.Invoke(permissionArray.Select(p => new PermissionStatus(p, IsPermissionGranted(p))).ToArray());
    }
}

namespace Gvr.Internal
{
    public class EmulatorConfig : MonoBehaviour
    {
        private static EmulatorConfig _instance;

        public static EmulatorConfig Instance
        {
            get
            {
                if (_instance == null) _instance = FindObjectOfType<EmulatorConfig>() ?? new GameObject("GvrEmulatorConfig").AddComponent<EmulatorConfig>();
                return _instance;
            }
        }
    }
}
