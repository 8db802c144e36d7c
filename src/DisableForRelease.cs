/*
 * Deactivates its whole GameObject on Awake in any non-development build.
 */
using UnityEngine;

public class DisableForRelease : MonoBehaviour
{
    private void Awake()
    {
        if (!Debug.isDebugBuild)
        {
            this.gameObject.SetActive(false);
        }
    }
}
