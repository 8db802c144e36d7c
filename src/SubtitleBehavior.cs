/*
 * Keeps a subtitle turned toward where a camera looks. In Spring and Fixed styles, each LateUpdate
 * turns it by yaw, and optionally pitch, toward the camera, either through a damped spring or as a
 * direct snap, and then clears roll. In Static style it is put back at fixed defaults. OnEnable
 * runs one snap pass so the subtitle starts out facing the camera.
 */
using UnityEngine;

public class SubtitleBehavior : MonoBehaviour
{
    enum SubStyle
    {
        Spring = 0,
        Fixed = 1,
        Static = 2
    }
    public Transform subtitleCamera;
    public float horizontalSpringConstant;
    public float horizontalDamping;
    public float horizontalMass;
    public float verticalSpringConstant;
    public float verticalDamping;
    public float verticalMass;
    /// <summary>
    /// Starts as Spring (value 0). UseSprings switches between Spring and Static, and Fixed is set
    /// only briefly by OnEnable.
    /// </summary>
    private SubStyle _style;

    public float topAngleBound;
    public float bottomAngleBound;

    public bool boundVerticalRotation = true;
    public bool useVerticalBoundingAngles = true;

    public Vector3 DefaultPosition = Vector3.zero;
    public Vector3 DefaultRotation = Vector3.zero;

    [SerializeField]
    public bool UseSprings
    {
        set
        {
            if (value)
            {
                _style = SubStyle.Spring;
            }
            else
            {
                _style = SubStyle.Static;
            }
        }
    }
    private float _horizontalAcceleration, _horizontalVelocity;
    private float _verticalAcceleration, _verticalVelocity;

    void OnEnable()
    {
        var previousStyle = _style;
        try
        {
            _style = SubStyle.Fixed;
            LateUpdate();
        }
        finally
        {
            // Restores the previous style even if the snap pass throws.
            _style = previousStyle;
        }
        
    }

    void LateUpdate()
    {
        switch (_style) {
            case SubStyle.Fixed:
            case SubStyle.Spring:
                if (boundVerticalRotation)
                    BoundVertically();
                BoundHorizontally();
                ZeroZRotation();
                break;

            case SubStyle.Static:
                // Be sure to reset it back to default for recentering
                transform.position = DefaultPosition;
                transform.rotation = Quaternion.Euler(DefaultRotation);
                break;
        }
        
    }

    private void BoundHorizontally()
    {
        // Get the horizontal value of the camera and the subtitle
        float camHorizAngle = Mathf.Atan2(
            subtitleCamera.forward.x, subtitleCamera.forward.z) * Mathf.Rad2Deg;
        float transHorizAngle = Mathf.Atan2(
            transform.forward.x, transform.forward.z) * Mathf.Rad2Deg;

        // Delta between the angles
        float deltaHorizAngle = Mathf.DeltaAngle(transHorizAngle, camHorizAngle);

        float horizAngleMove = deltaHorizAngle; // Default when not using a spring
        if (_style == SubStyle.Spring)
        {
            // Damped spring: force = k * delta - damping * velocity, acceleration = force / mass,
            // and this frame's move is (0.5 * a * dt + v) * dt. With k 10, delta 20, damping 1, v
            // 0, mass 1 and dt 0.02, the force is 200, the move is 0.04 degrees, and the velocity
            // becomes 4.
            float horizForce = horizontalSpringConstant * deltaHorizAngle - horizontalDamping * _horizontalVelocity;
            _horizontalAcceleration = horizForce / horizontalMass;
            horizAngleMove = (0.5f * _horizontalAcceleration * Time.deltaTime + _horizontalVelocity) * Time.deltaTime;
            _horizontalVelocity += _horizontalAcceleration * Time.deltaTime;
        }

        // Rotate the target towards the correct angle
        transform.Rotate(Vector3.up, horizAngleMove);
    }

    private void BoundVertically()
    {
        // DeltaAngle from 0 maps eulerAngles.x (0 to 360) into -180 to 180, so 350 becomes -10.
        float camVertAngle = Mathf.DeltaAngle(0f, subtitleCamera.eulerAngles.x);
        float transVertAngle = Mathf.DeltaAngle(0f, transform.eulerAngles.x); // pitch (x)

        // Delta between the angles
        float deltaVertAngle = Mathf.DeltaAngle(transVertAngle, camVertAngle);

        // In Fixed style the whole difference is applied at once, and the bounds are ignored.
        if (_style == SubStyle.Spring)
        {
            float vertAngle = transform.eulerAngles.x;
            if (useVerticalBoundingAngles)
            {
                // The subtitle stays level while the camera's pitch lies between the bounds and
                // follows only by the overshoot past a bound. For example, with topAngleBound -20
                // and the camera at -30, the target is -10.
                if (camVertAngle < topAngleBound)
                {
                    vertAngle = camVertAngle - topAngleBound;
                }
                else if (camVertAngle > bottomAngleBound)
                {
                    vertAngle = camVertAngle - bottomAngleBound;
                }
                else
                {
                    vertAngle = 0f;
                }
            }
            else
            {
                vertAngle = camVertAngle;
            }
            deltaVertAngle = Mathf.DeltaAngle(transVertAngle, vertAngle);

            float vertForce = verticalSpringConstant * deltaVertAngle - verticalDamping * _verticalVelocity;
            _verticalAcceleration = vertForce / verticalMass;
            deltaVertAngle = (0.5f * _verticalAcceleration * Time.deltaTime + _verticalVelocity) * Time.deltaTime;
            _verticalVelocity += _verticalAcceleration * Time.deltaTime;
        }

        // Rotate the target towards the correct pitch angle
        transform.Rotate(Vector3.right, deltaVertAngle);
    }

    private void ZeroZRotation()
    {
        // Don't roll the subtitle
        var euler = transform.eulerAngles;
        euler.z = 0f;
        transform.eulerAngles = euler;
    }
}
