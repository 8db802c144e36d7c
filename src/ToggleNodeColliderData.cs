/*
 * Pairs a collider with the node whose events toggle it.
 */
using UnityEngine;

public class ToggleNodeColliderData : MonoBehaviour
{
	public string nodeName;
	public Collider collider;
}
