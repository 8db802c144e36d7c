/*
 * Defines a selectable user response, compared and hashed by its Key alone, plus a string-keyed
 * dictionary of such responses. A null key or null texts become the literal text "null" rather
 * than null.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Newtonsoft.Json;

[Serializable]
public class UserChoice {
    public readonly string Key;
    public string DialogKey;
    public string ReactionDialogKey;
    public readonly string ShortText;
    public readonly string FullText;
    public string Tag;
    
    /// <summary>
    /// Accepts one condition string or an array of them, written in the condition syntax RuleEngine
    /// parses.
    /// </summary>
    [JsonConverter(typeof(OptionalArrayJsonConverter<string>))]
    public string[] ShowConditions;

    public enum Position : short {
        Unset = 0,
        Top = 1,
        Left = 2,
        Bottom = 3,
        Right = 4,
        App = 5,
    }

    public Position UiPosition = Position.Unset;
    
    public UserChoice(string key, string shortText, string fullText) {
        Key = key ?? "null";
        ShortText = shortText ?? "null";
        FullText = fullText ?? "null";
    }

    [UsedImplicitly, JsonConstructor]
    public UserChoice(string key, string dialogKey, string shortText, string fullText) : this(key, shortText, fullText) {
        DialogKey = dialogKey;
        // Replaces the ShortText set by the chained constructor: with shortText null and dialogKey
        // "vo_yes", ShortText becomes "vo_yes_short".
        ShortText = shortText ?? (DialogKey != null ? $"{DialogKey}_short" : "null");
    }

    public override bool Equals(object obj) {
        return obj is UserChoice && Key.Equals(((UserChoice) obj).Key);
    }

    public override int GetHashCode() {
        return Key.GetHashCode();
    }
}

[Serializable]
public class UserKeywords<TUserChoice> : Dictionary<string,TUserChoice> where TUserChoice : UserChoice {
}
