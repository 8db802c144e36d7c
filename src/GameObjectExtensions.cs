/*
 * Returns the GameObject's existing component of type T, adding one only when none is found.
 */
using UnityEngine;

public static class GameObjectExtensions 
{
	public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
	{
		T component = gameObject.GetComponent<T>();
		if(component == null) 
		{
			component = gameObject.AddComponent<T>();
		}

		return component;
	}

}
