/*
 * Maps up to five user choices onto a four-way button pad plus an app button. SetDialogUI sorts
 * the choices into slots (top, left, bottom, right, app), sets each button's label and stores an
 * action that passes its choice to Actor.OnUserKeyword. Button types index _buttonActions directly
 * and are shifted down by one to index _options. OnClick runs the bound action and then reports
 * the button as released.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConversationControllerVisual : QuadButtonControllerVisual
{
    [SerializeField] private Animator _voiceWaveformAnimator;

    [System.NonSerialized]
    public IActor Actor;

    [System.NonSerialized]
    private readonly UserChoice[] _options = new UserChoice[5];

    public ConversationControllerVisual()
    {
        // The action at index 0 starts voice recognition; GetUserChoice gives null for that type
        // because its slot would be -1.
        _buttonActions[0] = OnVoiceRecPressed;
    }

    public void OnClick(PlayerTool.ButtonType type)
    {
        // The null-conditional skips buttons with no bound choice. The base OnTouch is then called
        // with both flags false.
        _buttonActions[(int)type]?.Invoke();

        OnTouch(type, false, false);
    }

    public void OnVoiceRecListening(bool isListening)
    {
        if (_voiceWaveformAnimator)
        {
            _voiceWaveformAnimator.SetBool("isActive", isListening);
        }
    }

    public UserChoice GetUserChoice(PlayerTool.ButtonType type)
    {
        // Any type that maps outside slots 0 to 4 returns null.
        var slot = (int) type - 1;
        return slot < 0 || slot >= _options.Length ? null : _options[slot];
    }

    private void SortUserChoices(List<UserChoice> options, UserChoice[] targetArray)
    {
        for (var i = 0; i < targetArray.Length; i++)
        {
            targetArray[i] = null;
        }

        // The first pass places choices that have an explicit position, using the position minus
        // one as the slot, so a later duplicate position overwrites an earlier one.
        foreach (var option in options)
        {
            if (option.UiPosition == UserChoice.Position.Unset)
            {
                continue;
            }

            targetArray[(short)option.UiPosition - 1] = option;
        }

        foreach (var option in options)
        {
            if (option.UiPosition != UserChoice.Position.Unset)
            {
                continue;
            }

            // Unpositioned choices fill slots by count. One goes top. Two go left, then right.
            // More fill top, left, right, then bottom. Each further choice overwrites bottom, and
            // the app slot only takes positioned choices.
            if (options.Count == 1)
            {
                targetArray[0] = option;
            }
            else if (options.Count == 2)
            {
                if (targetArray[1] == null)
                {
                    targetArray[1] = option;
                }
                else
                {
                    targetArray[3] = option;
                }
            }
            else if (options.Count > 2)
            {
                if (targetArray[0] == null)
                {
                    targetArray[0] = option;
                }
                else if (targetArray[1] == null)
                {
                    targetArray[1] = option;
                }
                else if (targetArray[3] == null)
                {
                    targetArray[3] = option;
                }
                else
                {
                    targetArray[2] = option;
                }
            }
        }
    }

    public void SetDialogUI(List<UserChoice> options)
    {
        SortUserChoices(options, _options);
        SetupButton(_options[0], _topButton, PlayerTool.ButtonType.Top);
        SetupButton(_options[1], _leftButton, PlayerTool.ButtonType.Left);
        SetupButton(_options[2], _bottomButton, PlayerTool.ButtonType.Bottom);
        SetupButton(_options[3], _rightButton, PlayerTool.ButtonType.Right);
        SetupButton(_options[4], _appButton, PlayerTool.ButtonType.App);
    }

    private void SetupButton(UserChoice option, IConversationButton conversationButton, PlayerTool.ButtonType type)
    {
        if (option != null)
        {
            conversationButton.SetText(option.ShortText);
            // The lambda captures this option, so each button keeps its own choice, while Actor is
            // read at click time.
            _buttonActions[(int)type] = () =>
            {
                if (Actor != null)
                {
                    Actor.OnUserKeyword(option);
                }
            };
        }
        else
        {
            // Clearing both the label and the action makes a press of this button do nothing.
            conversationButton.SetText(null);
            _buttonActions[(int)type] = null;
        }
    }

    private void OnVoiceRecPressed()
    {
        if (Actor != null && Actor.VoiceRecognizer != null)
        {
            Actor.VoiceRecognizer.StartRecognition(Actor);
        }
    }
}
