/*
 * Abstract base holding the serialized DollyPointerUnityEvent Trigger that pointer-style
 * subclasses invoke.
 */
using UnityEngine;
using UnityEngine.Serialization;

public abstract class DollyEventTrigger : MonoBehaviour
{
    [FormerlySerializedAs("_trigger")]
    public DollyPointerUnityEvent Trigger;
}
