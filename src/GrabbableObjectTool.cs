/*
 * A player tool that is active while an object is held and forwards its clicks to that object.
 * Enabling it hides the controller laser and subscribes to scene changes. Disabling it deselects
 * the held object, which then animates back, and unsubscribes. A scene change destroys the held
 * object and clears the button hints.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GrabbableObjectTool : PlayerTool
{
    [SerializeField, HideInInspector] GvrControllerVisual _controllerVisualPrefab = null;
    [SerializeField, HideInInspector] DollyGvrLaserPointer _laserVisualPrefab = null;
    public GrabbableObject CurrentGrabbedObject = null;

    protected override IEnumerator OnEnableRoutine()
    {
        yield return StartCoroutine(base.OnEnableRoutine());
        DisableControllerLaser();
        SceneManager.activeSceneChanged += OnNewSceneLoaded;
    }

    protected override void OnDisable()
    {
        RemoveTool();
        base.OnDisable();
		StopGrabbingObject();
        SceneManager.activeSceneChanged -= OnNewSceneLoaded;
    }

    protected override void HandleClick(ButtonType button, DollyPointerEventData eventData)
    {
        if (CurrentGrabbedObject != null)
        {
            // The held object decides from its ObjectType whether to pick up or interact, and may
            // remove this tool itself.
            CurrentGrabbedObject.HandleInteract(button, eventData);
        }
    }

    public void DeselectObject()
    {
        if (CurrentGrabbedObject != null)
        {
            RemoveTool();
        }
    }

    void StopGrabbingObject()
    {
		if(CurrentGrabbedObject != null)
		{
			// Deselect also clears CurrentGrabbedObject on the tool and starts the return
			// animation.
			CurrentGrabbedObject.Deselect();
			CurrentGrabbedObject = null;
		}
    }

    protected override GvrControllerVisual CreateControllerInstance()
    {
        return Instantiate(_controllerVisualPrefab);
    }

    protected override DollyGvrLaserPointer CreateLaserInstance()
    {
        return Instantiate(_laserVisualPrefab);
    }

    void OnNewSceneLoaded( Scene oldScene, Scene newScene )
    {
		if (CurrentGrabbedObject)
        {
            // Remove our dude:
			Destroy(CurrentGrabbedObject.gameObject);
            // The UI is only reset while a DollyApp instance exists.
            if (DollyApp.Instance != null)
                DollyApp.Instance.Player.GrabbableObjectUI.SetOff();
		}
    }
}
