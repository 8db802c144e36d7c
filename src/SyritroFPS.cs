/// This script is to show estimated frame rate on GUI 
/// To show a realistic average - smoothing is used so it represents
/// the body of frame data rather than the spikes

using Syritro;
using UnityEngine;

public class SyritroFPS : MonoBehaviour
{
    [SerializeField] private TextMesh _textFieldHundreds;
    [SerializeField] private TextMesh _textFieldTens;
    [SerializeField] private TextMesh _textFieldOnes;
	
    public Camera cam;

    private readonly string[] _digits = new[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };
    private float fps = 60.0f;

    void Start()
    {
        if (cam == null)
        {
            cam = Camera.main;
        }

        if (cam != null)
        {
            // Parented to the camera with world position kept, so the display stays in view as the
            // head moves.
            transform.SetParent(cam.GetComponent<Transform>(), true);
        }
    }

    void LateUpdate() 
    {
        float timeDelta = Time.unscaledDeltaTime;	// independent from Time.timeScale
        // Exponential smoothing weight: at 60 fps delta is about 0.0167, giving 0.0167 / 0.5167 ≈
        // 0.032, so one frame moves the average about 3%.
        float curInterpolant = timeDelta / (0.5f + timeDelta);
        float curFps = 1.0f/timeDelta;
        fps = Mathf.Lerp(fps, (curFps), curInterpolant);
        // Each digit shows on its own text mesh; 123.7 fps shows 1, 2, 3. Values of 1000 or more
        // wrap to their last three digits.
        _textFieldHundreds.text = _digits[(int)(fps/100.0f) % 10];
        _textFieldTens.text = _digits[(int)(fps/10.0f) % 10];
        _textFieldOnes.text = _digits[(int)(fps % 10)];
    }
}
