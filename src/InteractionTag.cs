/*
 * A world-space tag attached to a grabbable object: it spawns one UI instance at a tag location
 * and plays show and hide animations on it. Hover, explicit Show/Hide calls and the tagged
 * object's select and deselect events all drive it. The order is fixed: OnEnable creates the
 * location if missing, subscribes to the object, and starts InitiateTag. InitiateTag waits for
 * localization in play mode, builds the UI, then applies _shouldShow. Property setters refresh
 * icon, text and placement, and HideUi keeps at most one of the two animation coroutines alive.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using JetBrains.Annotations;
using Syritro;

/// <summary>
/// Runs OnEnable outside play mode too, so the tag can build its UI in the editor; InitiateTag
/// skips the localization wait there.
/// </summary>
[ExecuteInEditMode]
public class InteractionTag : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public enum ShowBehavior
	{
		OnHover,
		Sticky
	}

	[SerializeField] private Sprite _icon;
	[SerializeField] private Sprite _noninteractableIcon;
	[SerializeField] private string _defaultText;
	[SerializeField] private string _inspectedText;
	[SerializeField] private string _noninteractableText;

	[SerializeField] private GrabbableObject _taggedObject;

	[SerializeField] private Transform _tagLocation;
	[SerializeField] private Transform _inspectedTagLocationOverride;

	[SerializeField] private bool _interactable = true;
	[NonSerialized] private bool _inspected = false;

	/// <summary>
	/// Marked DontSave when spawned so it is not written into the scene, and destroyed in OnDisable
	/// so each enable builds a new one.
	/// </summary>
	[NonSerialized] private InteractionTagUi _uiInsatnce;

	[SerializeField, HideInInspector] private InteractionTagUi _uiPrefab;

	/// <summary>
	/// _shouldShow is the requested visibility. OnHover mode also shows on pointer enter and hides
	/// on exit; Sticky mode restores _shouldShow when inspection ends.
	/// </summary>
	[SerializeField] public ShowBehavior _showBehavior;
	[SerializeField] private bool _shouldShow;

	/// <summary>
	/// After HideUi at most one of these is set, because starting one animation stops and clears
	/// the other. A finished animation leaves its field set, so repeating the same request returns
	/// early until the opposite one is made.
	/// </summary>
	private Coroutine _showCoroutine;
	private Coroutine _hideCoroutine;
	private Coroutine _initCoroutine;

	public Sprite Icon
	{
		get { return _icon; }
		set
		{
			_icon = value;
			UpdateUi();
		}
	}

	public Sprite NoninteractableIcon
	{
		get { return _noninteractableIcon; }
		set
		{
			_noninteractableIcon = value;
			UpdateUi();
		}
	}

	public string DefaultText
	{
		get { return _defaultText; }
		set
		{
			_defaultText = value;
			UpdateUi();
		}
	}

	public string InspectedText
	{
		get { return _inspectedText; }
		set
		{
			_inspectedText = value;
			UpdateUi();
		}
	}

	public string NoninteractableText
	{
		get { return _noninteractableText; }
		set
		{
			_noninteractableText = value;
			UpdateUi();
		}
	}

	public bool Interactable
	{
		get { return _interactable; }
		set
		{
			_interactable = value;
			UpdateUi();
		}
	}

	public Transform TagLocation
	{
		get { return _tagLocation; }
	}

	public bool Inspected
	{
		get { return _inspected; }
		set
		{
			_inspected = value;
			UpdateUi();
		}
	}

	/// <summary>
	/// Pointer entry shows the UI (HideUi(false)) and exit hides it; both are ignored before the UI
	/// exists or in Sticky mode.
	/// </summary>
	public void OnPointerEnter(PointerEventData eventData)
	{
		if (_uiInsatnce != null && _showBehavior == ShowBehavior.OnHover)
		{
			HideUi(false);
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (_uiInsatnce != null && _showBehavior == ShowBehavior.OnHover)
		{
			HideUi(true);
		}
	}

	private void OnEnable()
	{
		if (_tagLocation == null)
		{
			var tagLocationGo = new GameObject("Tag Location");
			tagLocationGo.transform.SetParent(transform, false);
			_tagLocation = tagLocationGo.transform;
		}

		// Selecting the tagged object switches the tag to its inspected state; deselection matters
		// only in Sticky mode.
		if (_taggedObject != null)
		{
			_taggedObject.SelectedEvent.AddListener(OnItemInspected);
			_taggedObject.DeselectedEvent.AddListener(OnItemInspectedFinish);
		}

		_initCoroutine = StartCoroutine(InitiateTag());
	}

	/// <summary>
	/// In play mode the UI is built only after localization is ready, so the first UpdateUi can
	/// translate its text.
	/// </summary>
	private IEnumerator InitiateTag()
	{
		if (Application.isPlaying)
		{
			yield return Localization.IsReady();
		}

		InstantiateUi();
		HideUi(!_shouldShow);
	}

	/// <summary>
	/// Spawns at most one UI per enable; the UpdateUi right after places it and fills its icon and
	/// text.
	/// </summary>
	private void InstantiateUi()
	{
		if (_uiPrefab != null && _uiInsatnce == null)
		{
			_uiInsatnce = Instantiate(_uiPrefab, _tagLocation, false);
			_uiInsatnce.gameObject.hideFlags = HideFlags.DontSave;

			UpdateUi();
		}
	}

	/// <summary>
	/// Teardown depends on the init coroutine handle, which OnEnable always sets; it undoes the
	/// subscriptions and destroys the UI.
	/// </summary>
	private void OnDisable()
	{
		if (_initCoroutine != null)
		{
			StopCoroutine(_initCoroutine);

			if (_taggedObject != null)
			{
				_taggedObject.SelectedEvent.RemoveListener(OnItemInspected);
				_taggedObject.DeselectedEvent.RemoveListener(OnItemInspectedFinish);
			}

			if (_uiInsatnce != null)
			{
				Destroy(_uiInsatnce.gameObject);
				_uiInsatnce = null;
			}

			// The animation of the destroyed UI is stopped and forgotten, so the next enable
			// animates its new UI.
			if (_showCoroutine != null)
			{
				StopCoroutine(_showCoroutine);
			}

			if (_hideCoroutine != null)
			{
				StopCoroutine(_hideCoroutine);
			}

			_showCoroutine = null;
			_hideCoroutine = null;
		}
	}

	public void Show()
	{
		_shouldShow = true;
		HideUi(false);
	}

	public void Hide()
	{
		_shouldShow = false;
		HideUi(true);
	}

	public void ShowIcon(bool show)
	{
		if (_uiInsatnce != null)
		{
			_uiInsatnce.SetIconVisibility(show);
		}
	}

	/// <summary>
	/// A request whose animation field is already set returns at once. The opposite request stops
	/// the running animation first, which is required because AnimateOn's cursor blink never ends
	/// on its own.
	/// </summary>
	private void HideUi(bool shouldHide)
	{
		if (_uiInsatnce != null)
		{
			if (shouldHide)
			{
				if (_hideCoroutine != null)
				{
					return;
				}

				if (_showCoroutine != null)
				{
					StopCoroutine(_showCoroutine);
				}

				_showCoroutine = null;
				_hideCoroutine = StartCoroutine(_uiInsatnce.AnimateOff());
			}
			else
			{
				if (_showCoroutine != null)
				{
					return;
				}

				if (_hideCoroutine != null)
				{
					StopCoroutine(_hideCoroutine);
				}

				_hideCoroutine = null;
				_showCoroutine = StartCoroutine(_uiInsatnce.AnimateOn());
			}
		}
	}

	/// <summary>
	/// Not interactable wins over inspected. Example: interactable and inspected with an override
	/// gives the inspected text at the override; not interactable gives the noninteractable icon
	/// and text, placed at the override only while inspected.
	/// </summary>
	private void UpdateUi()
	{
		Transform trans = !_inspected || _inspectedTagLocationOverride == null
			? _tagLocation
			: _inspectedTagLocationOverride;
		if (!_interactable)
		{
			UpdateUi(NoninteractableIcon, NoninteractableText, trans);
			return;
		}

		UpdateUi(_icon, !_inspected
			? _defaultText
			: _inspectedText, trans);
	}

	/// <summary>
	/// The text is a localization key, and it stays untranslated when no app instance exists. The
	/// UI copies the world position and rotation of the chosen transform.
	/// </summary>
	private void UpdateUi(Sprite icon, string text, Transform trans)
	{
		if (DollyApp.Instance)
		{
			text = DollyApp.Instance.Localization[text];
		}

		if (_uiInsatnce != null)
		{
			_uiInsatnce.SetIcon(icon);
			_uiInsatnce.SetText(text);

			_uiInsatnce.transform.position = trans.position;
			_uiInsatnce.transform.rotation = trans.rotation;
		}
	}

	/// <summary>
	/// Inspection switches to the inspected text and hides the tag whatever the show behavior.
	/// </summary>
	private void OnItemInspected()
	{
		_inspected = true;
		UpdateUi();
		HideUi(true);
	}

	/// <summary>
	/// Only Sticky tags come back, and only when they were requested shown; OnHover tags wait for
	/// the next pointer entry.
	/// </summary>
	private void OnItemInspectedFinish()
	{
		if (_showBehavior == ShowBehavior.Sticky)
		{
			HideUi(!_shouldShow);
		}
	}
}
