/*
 * Immutable bundle of dialog playback arguments: animation name, optional speaker, controller
 * lockout and subtitle flags, and a bool completion callback.
 */
using System;

public struct DialogAnimSpec
{
    public readonly string AnimName;
    public readonly string ActorName;
    public readonly bool DisableController;
    public readonly bool ShowInSubtitles;
    public readonly Action<bool> OnComplete;

    public DialogAnimSpec(string animName, string actorName, bool disableController, bool showInSubtitles, Action<bool> onComplete)
    {
        AnimName = animName;
        ActorName = actorName;
        DisableController = disableController;
        ShowInSubtitles = showInSubtitles;
        OnComplete = onComplete;
    }
}
