/*
 * On each enable, edit mode included, swaps in these global light probes.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LightProbeSetter : MonoBehaviour {

	[SerializeField]
	public LightProbes LightProbes;

	private void OnEnable() {
		LightmapSettings.lightProbes = LightProbes;
	}
}
