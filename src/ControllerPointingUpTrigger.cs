/*
 * Raises PointingUp when the controller's forward axis comes within TriggerAngle degrees of world
 * up, and StopPointingUp when it leaves. The check runs on every controller input update. Once the
 * app is ready, the angle is read from controller preferences, unless OverrideAnglePreference
 * keeps the serialized value.
 */
using System.Collections;
using Syritro;
using UnityEngine;
using UnityEngine.Events;

public class ControllerPointingUpTrigger : MonoBehaviour
{
    private ControllerPreferences _controllerPreferences;

    public UnityEvent PointingUp;
    public UnityEvent StopPointingUp;

    private bool _isPointingUp;
    public bool IsPointingUp
    {
        get
        {
            return _isPointingUp;
        }
        // Events fire only when the value changes, not on every update.
        private set
        {
            if (_isPointingUp != value)
            {
                _isPointingUp = value;

                if (_isPointingUp)
                {
                    PointingUp.Invoke();
                }
                else
                {
                    StopPointingUp.Invoke();
                }
            }
        }
    }

    // by default we take our pointing up value from the preferences, but we want to add that ability for certain triggers to have different angle values
    public bool OverrideAnglePreference;
    public float TriggerAngle;

    IEnumerator Start()
    {
        yield return StartCoroutine(App.IsReady());

        _controllerPreferences = DollyApp.Instance.Preferences.GetPreference<ControllerPreferences>();
        if (!OverrideAnglePreference)
        {
            TriggerAngle = _controllerPreferences.ControllerPointingUpAngle;
        }
    }

    private void OnEnable()
    {
        GvrControllerInput.OnControllerInputUpdated += OnControllerInputUpdated;
    }

    private void OnDisable()
    {
        GvrControllerInput.OnControllerInputUpdated -= OnControllerInputUpdated;
    }

    private void OnControllerInputUpdated()
    {
        // This is the angle between world up and the controller's forward. With TriggerAngle 30, a
        // controller raised 70 degrees above horizontal gives 20 and counts as pointing up.
        float angle = Vector3.Angle(Vector3.up, GvrControllerInput.Orientation * Vector3.forward);
        IsPointingUp = angle <= TriggerAngle;
    }
}
