/*
 * Draws a tag as an icon sprite plus text that types in one character at a time with a blinking
 * cursor. An Animator bool "On" drives states named "On" and "Off". The owning tag runs AnimateOn
 * and AnimateOff as coroutines on itself. SetText must come first, because it prepares the cursor
 * string and the delete timing that AnimateOff uses. Icon hiding is deferred until the animator
 * reaches Off.
 */
using JetBrains.Annotations;
using UnityEngine;

public class InteractionTagUi : MonoBehaviour
{
	[SerializeField] private SpriteRenderer _iconRenderer;
	[SerializeField] private TMPro.TextMeshPro _text;
	[SerializeField] private Animator _animator;
	[SerializeField] private SpriteRenderer _backgroundRenderer;

	private string _textString;
	private string _textStringWithCursor;

	/// <summary>
	/// Each typed character waits 0.075 s; the cursor blinks with a half-period of 0.2 s.
	/// </summary>
	private readonly YieldInstruction _textAnimWaitShow = new WaitForSeconds(0.075f);
	private readonly YieldInstruction _cursorAnimWait = new WaitForSeconds(0.2f);
	private YieldInstruction _textAnimWaitHide;
	private WaitUntil _waitUntilAnimationOff;

	private bool _iconVisible;
	private Coroutine _turnOffIconAfterAnimRoutine;

	private void Awake()
	{
		// Built once and reused; it is satisfied once animator layer 0 is in the state named Off.
		_waitUntilAnimationOff = new WaitUntil(() => _animator.GetCurrentAnimatorStateInfo(0).IsName("Off"));
	}

	/// <summary>
	/// Showing activates the icon at once. Hiding waits for the Off state so the icon leaves with
	/// the animation, and only one such wait runs at a time.
	/// </summary>
	public void SetIconVisibility(bool visible)
	{
		_iconVisible = visible;

		if (visible)
		{
			_iconRenderer.gameObject.SetActive(true);
		}
		else if (_turnOffIconAfterAnimRoutine == null)
		{
			_turnOffIconAfterAnimRoutine = StartCoroutine(TurnOffIconAfterAnimation());
		}
	}

	public void SetIcon(Sprite icon)
	{
		_iconRenderer.sprite = icon;
	}

	public void SetText(string text)
	{
		_textString = text ?? string.Empty;
		_textStringWithCursor = text + "_";
		// The delete step scales with text length so the deletion takes about 0.25/1.5 s in total;
		// 10 characters give 0.0167 s per step. An empty text counts as one character, so deleting
		// its cursor still ends.
		_textAnimWaitHide = new WaitForSeconds(0.25f / (Mathf.Max(_textString.Length, 1) * 1.5f));
	}

	/// <summary>
	/// Freezes the UI once the animator has settled in the state matching the On flag: it samples
	/// the current clip at time 1 s and switches the animator off. During a transition or a
	/// mismatched state it does nothing.
	/// </summary>
	[UsedImplicitly]
	private void DisableAnimator()
	{
		var animatorState = _animator.GetCurrentAnimatorStateInfo(0);
		if (animatorState.IsName("On") && _animator.GetBool("On") ||
		    animatorState.IsName("Off") && !_animator.GetBool("On"))
		{
			_animator.GetCurrentAnimatorClipInfo(0)[0].clip.SampleAnimation(gameObject, 1f);
			_animator.enabled = false;
		}
	}

	/// <summary>
	/// Restarts the text from empty every time it is called.
	/// </summary>
	public System.Collections.IEnumerator AnimateOn()
	{
		_iconRenderer.gameObject.SetActive(true);

		_animator.enabled = true;
		_animator.SetBool("On", true);

		_text.text = string.Empty;
		foreach (var character in _textString.ToCharArray())
		{
			_text.text += character;
			yield return _textAnimWaitShow;
		}

		// Blinks for as long as the component is enabled, so the coroutine lasts until stopped.
		// Example: 10 characters type in over 0.75 s before blinking starts.
		while (enabled)
		{
			_text.text = _textStringWithCursor;
			yield return _cursorAnimWait;
			_text.text = _textString;
			yield return _cursorAnimWait;
		}
	}

	/// <summary>
	/// Deletes from the end of whatever is shown, cursor included. Remove(i) drops everything from
	/// index i, so a 4-character text goes 4, 3, 2, 1, 0.
	/// </summary>
	public System.Collections.IEnumerator AnimateOff()
	{
		_animator.enabled = true;
		_animator.SetBool("On", false);

		var textLength = _text.text.Length;
		for (int i = textLength - 1; i >= 0; i--)
		{
			_text.text = _text.text.Remove(i);
			yield return _textAnimWaitHide;
		}

		// The icon takes its requested visibility only after the animator reaches Off.
		yield return _waitUntilAnimationOff;

		_iconRenderer.gameObject.SetActive(_iconVisible);
	}

	private System.Collections.IEnumerator TurnOffIconAfterAnimation()
	{
		yield return _waitUntilAnimationOff;
		// A request to show the icon made while waiting keeps it on.
		_iconRenderer.gameObject.SetActive(_iconVisible);
		_turnOffIconAfterAnimRoutine = null;
	}

	/// <summary>
	/// Disabling the component deactivates the whole UI object.
	/// </summary>
	public void OnDisable()
	{
		gameObject.SetActive(false);
	}
}
