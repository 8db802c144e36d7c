using UnityEngine;

/// <summary>
/// Has empty Start and Update and no handler interface, so it never fires anything.
/// </summary>
public class AppButtonLongPressingTrigger : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }

}
