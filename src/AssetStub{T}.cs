using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The asset bundle file is named by AssetId and sits under AssetBundleDir.
/// </summary>
public abstract class AssetStub<T> : AssetStub where T : UnityEngine.Object {
	/// <summary>
	/// Base class to control interations with disk, network and AssetBundle assets
	/// </summary>
	public abstract class AssetRequest : CustomYieldInstruction {
		/// <summary>
		/// Indicated requested opperation is complete. Gets or sets the is done.
		/// </summary>
		/// <value><c>true</c> if is done; otherwise, <c>false</c>.</value>
		public virtual bool IsDone { get; protected set; }
		/// <summary>
		/// The asset requested from disk, network or AssetBundle
		/// </summary>
		/// <value>The T.</value>
		public virtual T Asset { get; protected set; }

		/// <summary>
		/// Keep request the asset has been returned from AssebtBuild
		/// </summary>
		public override bool keepWaiting { get { return !IsDone; } }

		/// <summary>
		/// Frees current memory space taken up by the requested asset
		/// </summary>
		public virtual void Unload() { }
	}

	/// <summary>
	/// Handles manipulation of local Resources.
	/// </summary>
	private class ResourceAssetRequest : AssetRequest {
		/// <summary>
		/// Reference to internal unsafe Unity async local resource fetching.
		/// </summary>
		private readonly ResourceRequest _request;

		/// <summary>
		/// Initializes a new instance of the <see cref="AssetStub`1+ResourceAssetRequest"/> class.
		/// </summary>
		/// <param name="request">Request.</param>
		public ResourceAssetRequest(ResourceRequest request) {
			// Resources request; nothing in the project creates this type.
			_request = request;
		}
		/// <summary>
		/// Indicates whether the request is done.
		/// </summary>
		/// <value><c>true</c> if this instance is done; otherwise, <c>false</c>.</value>
		public override bool IsDone { get { return _request.isDone; } }
		/// <summary>
		/// Gets the asset.
		/// </summary>
		/// <value>The asset.</value>
		public override T Asset { get { return (T)_request.asset; } }

		/// <summary>
		/// Passes request to unload to Resources instance
		/// </summary>
		public override void Unload() {
			// Resources.UnloadAsset is only called once the asset has loaded.
			if (_request.asset != null) {
				Resources.UnloadAsset(_request.asset);
			}
		}
	}

	/// <summary>
	/// Handles AssetBundle interaction, including stub + value initialization and managed memory destruction
	/// </summary>
	private class BundleAssetRequest : AssetRequest {
		/// <summary>
		/// Reference to internal unsafe Unity async AB fetching.
		/// </summary>
		private readonly AssetBundleCreateRequest _bundleRequest;
		/// <summary>
		/// Created lazily once the bundle has loaded; stays null when the bundle fails to load.
		/// </summary>
		private AssetBundleRequest _assetRequest;

		/// <summary>
		/// Initializes a new instance of the <see cref="AssetStub.AssetStub`1+BundleAssetRequest"/> class.
		/// </summary>
		public BundleAssetRequest(string path) {
			_bundleRequest = AssetBundle.LoadFromFileAsync(path);
		}

		/// <summary>
		/// Keeps the request until the bundle is loaded
		/// </summary>
		/// <value><c>true</c> if keep waiting; otherwise, <c>false</c>.</value>
		public override bool keepWaiting {
			get {
				// Polled every frame by the yield; the asset load starts only once, after the
				// bundle is ready.
				if (_assetRequest == null && _bundleRequest.isDone && _bundleRequest.assetBundle) {
					// Only the first asset name is loaded, and it is loaded as a GameObject whose
					// T component becomes Asset.
					_assetRequest = _bundleRequest.assetBundle.LoadAssetAsync<GameObject>(_bundleRequest.assetBundle.GetAllAssetNames()[0]);
				}
				return !IsDone;
			}
		}
		/// <summary>
		/// Indicates whether the request is done.
		/// </summary>
		/// <value><c>true</c> if this instance is done; otherwise, <c>false</c>.</value>
		public override bool IsDone { get { return _bundleRequest.isDone && (_bundleRequest.assetBundle == null || _assetRequest.isDone); } }
		/// <summary>
		/// Gets the asset.
		/// </summary>
		/// <value>The asset.</value>
		public override T Asset { get { return _assetRequest == null ? null : ((GameObject)_assetRequest.asset).GetComponent<T>(); } }

		
		/// <summary>
		/// Unloads the managed allocation of the InstantiatedAsset.
		/// </summary>
		public override void Unload() {
			// Unload(true) also destroys objects loaded from the bundle, including the Asset
			// returned earlier.
			_assetRequest = null;
			if (_bundleRequest.assetBundle) {
				_bundleRequest.assetBundle.Unload(true);
			}
		}
	}

	/// <summary>
	/// Handles external content through a WWW request to build AssetBundle isntances
	/// </summary>
	private class WwwBundleRequest : AssetRequest {
		/// <summary>
		/// Refrenece to internal unsafe WWW request for retrieving remote content.
		/// </summary>
		private readonly WWW _bundleRequest;
		private AssetBundleRequest _assetRequest;

		/// <summary>
		/// Initializes a new instance of the <see cref="AssetStub.AssetStub`1+WwwBundleRequest"/> class.
		/// </summary>
		public WwwBundleRequest(string path) {
			_bundleRequest = new WWW(path);
		}

		/// <summary>
		/// Sustains unless the web request has a non-null non-empty error response.
		/// </summary>
		/// <value><c>true</c> if keep waiting; otherwise, <c>false</c>.</value>
		public override bool keepWaiting {
			get {
				// The error is checked before assetBundle is touched, since a failed download
				// yields no bundle.
				if (_assetRequest == null && _bundleRequest.isDone && String.IsNullOrEmpty(_bundleRequest.error) && _bundleRequest.assetBundle) {
					_assetRequest = _bundleRequest.assetBundle.LoadAssetAsync<GameObject>(_bundleRequest.assetBundle.GetAllAssetNames()[0]);
				}
				return !IsDone;
			}
		}
		/// <summary>
		/// Indicates whether the request is done; true if error response is non-null or _request.isDone
		/// </summary>
		/// <value><c>true</c> if this instance is done; otherwise, <c>false</c>.</value>
		public override bool IsDone {
			get {
				// Any download error ends the wait right away, and Asset then returns null.
				if (!String.IsNullOrEmpty(_bundleRequest.error)) {
					return true;
				}
				return _bundleRequest.isDone && (_bundleRequest.assetBundle == null || _assetRequest.isDone);
			}
		}

		/// <summary>
		/// Gets the asset, logging the request error if there is one
		/// </summary>
		/// <value>The asset.</value>
		public override T Asset {
			get {
				if (!String.IsNullOrEmpty(_bundleRequest.error)) {
					Debug.LogError(_bundleRequest.error);
					return null;
				}
				return _assetRequest == null ? null : ((GameObject)_assetRequest.asset).GetComponent<T>();
			}
		}

		/// <summary>
		/// Unloads the managed allocation of the InstantiatedAsset.
		/// </summary>
		public override void Unload() {
			_assetRequest = null;
			if (_bundleRequest.assetBundle) {
				_bundleRequest.assetBundle.Unload(true);
			}
			// The null-conditional operator never triggers here, since the readonly field is
			// always set in the constructor.
			_bundleRequest?.Dispose();
		}
	}

	/// <summary>
	/// The resource path for the current working set. This is the 
	/// path used to find local resources.
	/// </summary>
	private string ResourcePath { get { return string.Format(RuntimeResourceAssetPathFormat, AssetId); } }

	/// <summary>
	/// Tells the ABManager what generic type to load when fetching the associated object
	/// This method automatically supports any subclass of Stub<T> because no parameters are specified
	/// </summary>
	/// <returns>The asset type.</returns>
	public override Type GetAssetType() {
		return typeof (T);
	}

	/// <summary>
	/// Used to avoid exposing public Instantiate version with Editor value only
	/// </summary>
	public T InstantiateAsset() {
		// The instance is cloned before the loaded original is destroyed, so the caller owns only
		// the clone.
		T asset = Load();
		var clone = UnityEngine.Object.Instantiate(asset);
		UnloadAsset(asset);
		return clone;
	}
	/// <summary>
	/// Loads the the AB Asset instance to _asset
	/// </summary>
	public T Load() {
		// Synchronous, blocking load; returns null when the file is missing or unreadable.
		AssetBundle bundle = AssetBundle.LoadFromFile(string.Format("{0}/{1}", AssetBundleDir, AssetId));
		if(bundle) {
			// Throws IndexOutOfRangeException when the bundle holds no asset of type T.
			T result = bundle.LoadAllAssets<T>()[0];
			// Unload(false) keeps the loaded asset alive after the bundle is released.
			bundle.Unload(false);
			return result;
		}
		return null;
	}

	/// <summary>
	/// Loads the data from the StubPath as a new instance of the asset type,
	/// returning an AssetRequest API to manage the loading.
	/// </summary>
	public AssetRequest LoadAsync() {
		// Goes through the WWW path even for local files; the path is not prefixed with a URL
		// scheme.
		return new WwwBundleRequest(string.Format("{0}/{1}", AssetBundleDir, AssetId));
	}

	/// <summary>
	/// Unloads the local memory allocation of the asset
	/// </summary>
	/// <param name="asset">Asset. Instantiated AssetBundle instance</param>
	private void UnloadAsset(T asset) {
		UnityEngine.Object.Destroy(asset);
	}
}
