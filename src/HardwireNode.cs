using System.Collections;
using System.Collections.Generic;
using Syritro;
using UnityEngine;

public class HardwireNode : MonoBehaviour {
	/// <summary>
	/// Static, so at most one node's hardwire is active across every scene.
	/// </summary>
	private static HardwireNode _activeHardwire;


	/// <summary>
	/// The stub to load the hardwired asset resources locally
	/// </summary>
	[SerializeField, Tooltip("The hardwired asset prefab")]
	private HardwiredAssetAssetStub _stub;

	public Shader OverrideShader;

	[System.NonSerialized]
	private AssetStub<HardwiredAsset>.AssetRequest _request;
	[System.NonSerialized]
	private HardwiredAsset _asset;

	private void OnDestroy() {
		if (_request != null) {
			_request.Unload();
		}
	}

	[ContextMenu("Enable Hardwire")]
	private void EnableHardwire() {
		StartCoroutine(EnableHardwireRoutine());
	}

	public IEnumerator EnableHardwireRoutine() {
		// Enabling a node that is already active does nothing; otherwise the previous node is torn
		// down first.
		if (_activeHardwire != this) {
			if (_activeHardwire && _activeHardwire != this) {
				_activeHardwire.DisableHardwire();
			}

			_activeHardwire = this;
			if (_stub) {
				if (_request == null) {
					_request = _stub.LoadAsync();
				}
				// The request is a CustomYieldInstruction, so the coroutine resumes when
				// keepWaiting goes false, even after a download error.
				yield return StartCoroutine(_request);
				// A failed load has no asset to instantiate; the request reports the error.
				if (!_request.Asset) yield break;
				_asset = Instantiate(_request.Asset);
				_asset.gameObject.SetActive(true);
				if (OverrideShader) {
					// sharedMaterial changes the material asset itself, so every renderer using it
					// is affected.
					_asset.GetComponentInChildren<MeshRenderer>().sharedMaterial.shader = OverrideShader;
				}
				_asset.GetComponentInChildren<MeshRenderer>().sharedMaterial.mainTexture.filterMode = FilterMode.Bilinear;
				
				// Combines the instantiated clone in the scene, not the loaded prefab.
				StaticBatchingUtility.Combine(_asset.gameObject);
			}
			if (_asset) {
				RenderSettings.skybox = _asset.SkyboxMaterial;
			}
		}
	}
	public void DisableHardwire() {
		if (_asset != null) {
			Destroy(_asset.gameObject);
		}
		if (_request != null) {
			// Request.Asset is null after a failed load.
			_request.Asset?.gameObject.SetActive(false);
			_request.Unload();
			_request = null;
		}
		if (_activeHardwire == this) {
			_activeHardwire = null;
		}
	}
}
