using UnityEngine;

/// <summary>
/// The binding of an Esper material track: pushes one shader parameter at a time to every
/// material, as MaterialManager does for the saturation.
/// </summary>
public class EsperMaterialController : MonoBehaviour
{
    public string Parameter;
    public float Value;

    public void UpdateParameter()
    {
        Shader.SetGlobalFloat(Parameter, Value);
    }
}
