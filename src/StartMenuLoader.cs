/*
 * Start loads a hardwired asset prefab through its stub, then instantiates, rotates, shifts and
 * reshades it. It then marks the scene initialized and fades the player to invisible. OnDestroy
 * destroys the instance and unloads the request.
 */
using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;
using App = DollyApp;

public class StartMenuLoader : MonoBehaviour, SceneInitializer
{
    public bool SceneInitialized { get; private set; }

    [NonSerialized]
    private AssetStub<HardwiredAsset>.AssetRequest _request;
    [NonSerialized]
    private HardwiredAsset _asset;

    [SerializeField, Tooltip("The hardwired asset prefab")]
    private HardwiredAssetAssetStub _stub;
    [SerializeField]
    private float _nodeRotation;

    public IEnumerator Start()
    {
        if (_stub)
        {
            // An existing request is reused rather than started again.
            if (_request == null)
                _request = _stub.LoadAsync();

            yield return StartCoroutine(_request);
            _asset = Instantiate(_request.Asset);
            _asset.gameObject.SetActive(true);
            _asset.transform.Rotate(0, _nodeRotation, 0);
            _asset.transform.Translate(-1 * _asset.NodePosition.x, 0, -1 * _asset.NodePosition.z);
            _asset.GetComponentInChildren<MeshRenderer>().sharedMaterial.shader = Shader.Find("GoogleVR/Softserve/CustomAlphaTested");
        }
        // Set even when no stub is assigned, so the scene still counts as initialized.
        SceneInitialized = true;
        App.Instance.Player.PlayerFader.FadeToInvisible();
    }

    private void OnDestroy()
    {
        if (_asset != null)
            Destroy(_asset.gameObject);
        if (_request != null)
        {
            _request.Asset.gameObject.SetActive(false);
            _request.Unload();
            _request = null;
        }
    }
}
