/*
 * Sets the global shader float "Saturation", starting at 1 when the app awakes.
 */
using JetBrains.Annotations;
using UnityEngine;

public class MaterialManager : MonoBehaviour
{
	private void AppAwake()
	{
		SetSaturation(1f);
	}

	public void SetSaturation(float saturation)
	{
		Shader.SetGlobalFloat("Saturation", saturation);
	}
}
