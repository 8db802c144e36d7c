/*
 * Turns on scene fog through RenderSettings once the hardwire step reports completion.
 */
using UnityEngine;

[ExecuteInEditMode]

public class EnableFog : MonoBehaviour
{
    public void OnHardwireComplete()
    {
        RenderSettings.fog = true;
    }
}
