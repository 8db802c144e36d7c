using System;
using Newtonsoft.Json;
using UnityEngine;
using Random = UnityEngine.Random;

#if UNITY_EDITOR
using Debug = UnityEngine.Debug;
#endif // UNITY_EDITOR

[DisallowMultipleComponent]
public class Hardwire : MonoBehaviour {
	public const string HardwireLayerName = "Hardwire";
	public const string HardwireForegroundLayerName = "HardwireForeground";

	private int BackgroundCubemapSize {
		get { return Settings.CubemapSize / 2; }
	}

	// Editor variables
	[HardwireSettingsProperty]
	public HardwireSettings Settings;

	// Runtime variables

	[Tooltip("The generated mesh")]
	private GameObject HardwiredMesh = null;

	// Sampling camera
	private Camera _sampleCamera;

    // Color arrays for color processing

    // Used to sample from the first item rendered by the HardwireCamera
    private Color32[] _sceneColor32Array;
    // Used to sample from a second cubemap rendered by the HardwireCamera
    private Color32[] _sceneBackgroundColor32Array;

	private Color32[] _foregroundMeshIds;
	private Color32[] _backgroundMeshIds;
}
