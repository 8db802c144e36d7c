/*
 * Serializable rule action data read through Json.NET converters, covering dialog keys, speaker,
 * user choices and commands to run before and after. GetNextDialogKey steps through the keys in
 * order and then keeps returning the last one.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class RuleAction
{
    public const string NoDialogKey = "no_dialog";
}

[Serializable]
public class RuleAction<TUserChoie> : RuleAction where TUserChoie : UserChoice
{
    [JsonConverter(typeof(OptionalArrayJsonConverter<string>))]
    public string[] DialogKey = new string[0];
    public string DialogLine;
    public string ActorName;
    public bool ClearPreviousUserChoices = true;
    public bool DisableController;
    public bool ShowInSubtitles;

    public string IntentContext;

    public List<TUserChoie> UserChoice = new List<TUserChoie>();
    public List<string> UserChoiceIds = new List<string>();

    public bool SetIntentContext = true;

    /// <summary>
    /// This field is kept out of serialization, so the cursor starts at 0 on a freshly loaded
    /// action.
    /// </summary>
    [NonSerialized] private int _nextDialogKeyIndex;

    [JsonConverter(typeof(ExecuteCommandJsonConverter))]
    public ExecuteCommand ExecuteBefore;
    [JsonConverter(typeof(ExecuteCommandJsonConverter))]
    public ExecuteCommand ExecuteAfter;

    public string GetNextDialogKey()
    {
        if (DialogKey.Length == 0)
        {
            return null;
        }

        if (_nextDialogKeyIndex >= DialogKey.Length)
        {
            // Example: keys a, b and c return a, b, c, and then c on every later call. The clamp
            // also covers a key array that was replaced by a shorter one.
            _nextDialogKeyIndex = DialogKey.Length - 1;
        }

        return DialogKey.Length > _nextDialogKeyIndex ? DialogKey[_nextDialogKeyIndex++] : null;
    }
}
