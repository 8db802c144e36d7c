using UnityEngine;

/// <summary>
/// Stub and asset fetcher for a local AB reference load
/// </summary>
public class CubemapAssetStub : AssetStub<Cubemap> {

}
