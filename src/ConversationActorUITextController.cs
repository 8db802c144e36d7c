/*
 * Puts text into a UI Text. When new text is taller than its mask, the text starts offset downward
 * and, after a pause, scrolls upward to its end position. Clear empties the text either at once or
 * after a delay, and one tracked coroutine handles the delayed case. SetText stops any pending
 * delayed clear so the new line is not wiped. The scroll coroutine is tracked too, so each new
 * line restarts it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ConversationActorUITextController : MonoBehaviour
{
    [SerializeField] private Text _text;
    [SerializeField] private RectTransform _textRect;
    [SerializeField] private RectTransform _maskRect;
    [SerializeField] private ContentSizeFitter _contentSizeFitter;
    [SerializeField, Tooltip("Updated in OnEnable.  Toggle behavior to see changes take effect.")] private float _dialogClearTime = 2f;
    [SerializeField] private float _waitToScroll = 3f;
    [SerializeField] private float _scrollSpeed = 18f;

    private float _clearTime;
    private Coroutine _clearDialogCoroutune;
    private YieldInstruction _dialogClearWait;
    private YieldInstruction _waitToScrollInstruction;
    private Coroutine _scroll;

    private void Awake()
    {
        // This wait is built once in Awake, while _dialogClearWait is rebuilt on every enable.
        _waitToScrollInstruction = new WaitForSeconds(_waitToScroll);
    }

    private void OnEnable()
    {
        _dialogClearWait = new WaitForSeconds(_dialogClearTime);
    }

    public void Clear(bool immediate = false)
    {
        if (immediate)
        {
            _text.text = null;
            if (_clearDialogCoroutune != null)
            {
                StopCoroutine(_clearDialogCoroutune);
                _clearDialogCoroutune = null;
            }
        }
        else
        {
            if (_clearDialogCoroutune != null)
            {
                // A delayed clear that is already pending is left alone, so repeated calls don't
                // extend the delay.
                return;
            }

            _clearDialogCoroutune = StartCoroutine(DelayedClearDialog());
        }
    }

    public void SetText(string text)
    {
        if (_clearDialogCoroutune != null)
        {
            StopCoroutine(_clearDialogCoroutune);
            _clearDialogCoroutune = null;
        }

        // Layout and scrolling run again only for non-empty text that differs from what is shown,
        // so refreshing the same line keeps its scroll position.
        var newDialog = (!string.IsNullOrEmpty(text) && !_text.text.Equals(text));
        _text.text = text;

        if (newDialog)
        {
            if (_contentSizeFitter != null)
            {
                // Forces the fitter to size the text now, so the height compare in HandleScroll
                // sees the new height.
                _contentSizeFitter.SetLayoutVertical();
            }

            HandleScroll();
        }
    }

    private IEnumerator DelayedClearDialog()
    {
        yield return _dialogClearWait;
        _text.text = null;
        _clearDialogCoroutune = null;
    }

    private void HandleScroll()
    {
        if (_scroll != null)
        {
            // The earlier scroll is stopped so that two coroutines never move the rect at once.
            StopCoroutine(_scroll);
        }

        if (_maskRect != null && _textRect != null)
        {
            var rect = _maskRect.rect;
            if (rect.height < _textRect.rect.height)
            {
                // Example: text 140 high in a 100 high mask gives 20. The text starts at -20 and
                // ends at +20, a travel of 40, which equals the height difference.
                var halfHeightDifference = (_textRect.rect.height - _maskRect.rect.height) / 2;
                _textRect.anchoredPosition = new Vector2(_textRect.anchoredPosition.x, -halfHeightDifference);
                _scroll = StartCoroutine(Scroll(halfHeightDifference));
            }
            else
            {
                // Text that fits is reset to a zero vertical offset.
                _textRect.anchoredPosition = new Vector2(_textRect.anchoredPosition.x, 0);
            }
        }
    }

    private IEnumerator Scroll(float halfHeightDifference)
    {
        yield return _waitToScrollInstruction;

        var scrollComplete = false;
        while (!scrollComplete)
        {
            yield return null;
            // Moves up by _scrollSpeed units per second. At 18 units per second, a travel of 40
            // takes about 2.2 seconds after the initial wait.
            _textRect.anchoredPosition = new Vector2(_textRect.anchoredPosition.x, _textRect.anchoredPosition.y + Time.deltaTime * _scrollSpeed);
            scrollComplete = _textRect.anchoredPosition3D.y >= halfHeightDifference;
        }

        // Snaps to the exact end, because the last frame's step can overshoot it.
        _textRect.anchoredPosition = new Vector2(_textRect.anchoredPosition.x, halfHeightDifference);
        _scroll = null;
    }
}
