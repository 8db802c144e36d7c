/*
 * Turns pointer clicks into at most one reaction per attempt. StartAttempt opens listening. A
 * click while listening reacts with Success when in range; out of range it reacts with
 * FailureClick if only one attempt is allowed, or else starts a cooldown during which clicks are
 * ignored. EndAttempt reports FailureNoClick when nothing reacted, then resets range, cooldown and
 * last reaction.
 */
using Syritro;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Event handling related to triggering reaction states.
/// </summary>
public class VKTriggerHandler : MonoBehaviour
{
    /// <summary>
    /// Reaction events that fire when the user responds to a trigger during a response.
    /// </summary>
    public event Action<VKTriggerReactionType> Reaction;

    /// <summary>
    /// Fires when the user registers a click.
    /// </summary>
    public event Action ReceivedInput;

    /// <summary>
    /// Set whether the user's cursor/reticle is within range of the trigger prompt.
    /// </summary>
    public bool IsInTriggerRange { get; set; }

    private VKPreferences _vkPreferences;
    private Coroutine _cooldownRoutine;
    private bool _listen;
    private VKTriggerReactionType _lastReaction = VKTriggerReactionType.FailureNoClick;

    private IEnumerator Start()
    {
        if (App.Instance == null)
        {
            yield return App.IsReady();
        }

        // Preferences are read only after the app is ready.
        _vkPreferences = App.Instance.Preferences.GetPreference<VKPreferences>();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // ReceivedInput fires on every click, whether or not an attempt is open.
        if (ReceivedInput != null)
        {
            ReceivedInput();
        }

        // Clicks are ignored outside an attempt and while a cooldown is running.
        if (_listen && _cooldownRoutine == null)
        {
            if (IsInTriggerRange)
            {
                React(VKTriggerReactionType.Success);
            }
            else
            {
                if (_vkPreferences.OneAttemptPerResponse)
                {
                    React(VKTriggerReactionType.FailureClick);
                }
                else
                {
                    _cooldownRoutine = StartCoroutine(Cooldown());
                }
            }
        }
    }

    private IEnumerator Cooldown()
    {
        yield return new WaitForSeconds(_vkPreferences.AttemptCooldown);
        // Clearing the reference lets clicks count again.
        _cooldownRoutine = null;
    }

    private void StopCooldown()
    {
        if (_cooldownRoutine != null)
        {
            StopCoroutine(_cooldownRoutine);
            _cooldownRoutine = null;
        }
    }

    private void React(VKTriggerReactionType reactionType)
    {
        _lastReaction = reactionType;
        if (Reaction != null)
        {
            Reaction(reactionType);
        }

        // Listening stops after any reaction, so one attempt yields at most one reaction.
        _listen = false;
    }

    public void StartAttempt()
    {
        // Restarting ends the old attempt first, which may fire FailureNoClick for it.
        if (_listen)
        {
            Log.Warn(Tag.VK, "Trying to start during an active attempt. Ending attempt.");
            EndAttempt();
        }

        _listen = true;
    }

    public void EndAttempt()
    {
        _listen = false;

        // If Success or FailureClick was recorded, nothing fires here; only an attempt that never
        // reacted reports FailureNoClick.
        switch (_lastReaction)
        {
            case VKTriggerReactionType.FailureNoClick:
                React(VKTriggerReactionType.FailureNoClick);
                break;
        }

        ResetHandler();
    }

    private void ResetHandler()
    {
        StopCooldown();
        IsInTriggerRange = false;
        // Back to the default, so the next EndAttempt reports no click unless React runs first.
        _lastReaction = VKTriggerReactionType.FailureNoClick;
    }
}
