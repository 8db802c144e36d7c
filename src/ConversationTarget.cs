/*
 * Abstract base for what plays conversation lines: PlayConversationLine returns whether the line
 * was found and reports completion through its callback.
 */
using System;
using UnityEngine;

public abstract class ConversationTarget : MonoBehaviour
{
    protected const string wwiseNamePrefixFormat = "Play_{0}";

    public abstract bool IsTalking { get; }

    public abstract bool PlayConversationLine(string line, Action<bool> cbOnFinished);
}
