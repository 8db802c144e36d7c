/*
 * Fallback target without animation: it is never talking, and every line reports itself found and
 * finishes immediately, not aborted.
 */
using System;
using UnityEngine;

public class NoAnimConversationTarget : ConversationTarget
{
    private void Awake()
    {
        // DontSave keeps this runtime-added component out of saved scenes.
        hideFlags = HideFlags.DontSave;
    }

    public override bool IsTalking { get { return false; } }

    public override bool PlayConversationLine(string line, Action<bool> cbOnFinished)
    {
        cbOnFinished(false);
        return true;
    }
}
