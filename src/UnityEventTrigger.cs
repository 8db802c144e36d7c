/*
 * Abstract base exposing the serialized PointerUnityEvent Trigger that Unity-pointer subclasses
 * invoke.
 */
using UnityEngine;
using UnityEngine.Serialization;

public abstract class UnityEventTrigger : MonoBehaviour
{
    [FormerlySerializedAs("_trigger")]
    public PointerUnityEvent Trigger;
}
