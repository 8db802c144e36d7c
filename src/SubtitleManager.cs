using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;


public class SubtitleManager : MonoBehaviour
{
    [SerializeField]
    private List<TextMeshPro> _subtitles;

    [SerializeField]
    private SubtitleBehavior _behavior;

    [SerializeField]
    private float _defaultSubtitleTimeout = 5f;

    public int TextId { get; private set; }

    /// <summary>
    /// Deactivating the object also stops its coroutines, which cancels a pending timeout.
    /// </summary>
    void OnDisable()
    {
        // Force close the UI when disabled.
        gameObject.SetActive(false);
    }

	public int SetText(string subtitle)
    {
        // A negative timeout selects the default timeout.
        return SetText(subtitle, -1f);
    }

    public int SetText(string subtitle, float timeout)
    {
        return SetText(subtitle, (float?)timeout);
    }

    /// <summary>
    /// Null timeout keeps the text until cleared; negative means the default 5 s.
    /// </summary>
    public int SetText(string subtitle, float? timeout = default(float?))
    {
        // By default, subtitles timeout after 5s
        if (timeout.HasValue && timeout.Value < 0.0f)
            timeout = _defaultSubtitleTimeout;
        
        // When disabled the text is not shown, but the id still advances so older ids stay stale.
        if(enabled)
        {
            // Stop the current pending show/hide routine and force the panel to hide
            StopAllCoroutines();
            gameObject.SetActive(true);

            foreach (var sub in _subtitles)
            {
                // Set the UI text
                sub.text = subtitle;
            }

        
            // Start a coroutine to remove the subtitle ui after it has timed out
            if (timeout.HasValue)
                StartCoroutine(ClearSubtitleUi(timeout.Value));
        }

        // Each call returns a new id; ClearText with an older id does nothing, so a later subtitle
        // is not cleared by an earlier owner.
        return ++TextId;
    }
    
    public void ClearText()
    {
        ClearText(TextId);
    }
    public void ClearText(int textId)
    {
        if (textId == TextId)
        {
            gameObject.SetActive(false);
            RemoveText();
        }
    }

    public bool UseSprings
    {
        set
        {
            _behavior.UseSprings = value;
        }
    }

    void RemoveText()
    {
        foreach (var sub in _subtitles)
        {
            sub.text = string.Empty;
        }
    }

    IEnumerator ClearSubtitleUi(float timeout)
    {
        while (timeout > 0)
        {
            timeout -= Time.deltaTime;
            yield return null;
        }
        gameObject.SetActive(false);
        RemoveText();
    }
}
