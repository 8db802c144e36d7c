/*
 * Shows the object only while its show state is set and Esper is inactive; either setter
 * recomputes visibility immediately.
 */
using UnityEngine;

public class EsperTotem : MonoBehaviour {

	private bool _esperActive;
	private bool _showState;

	public void SetEsperActiveState(bool active)
	{
		_esperActive = active;
		UpdateTotemVisibility();
	}

	public void SetTotemShowState(bool show)
	{
		_showState = show;
		UpdateTotemVisibility();
	}

	private void UpdateTotemVisibility()
	{
		if (_showState && !_esperActive)
		{
			gameObject.SetActive(true);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
}
