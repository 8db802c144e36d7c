using System;

/// <summary>
/// Represents a unique index into a set of chat rule variables, represent the index as an integer but
/// make it type safe so we can't confuse it with the count or any other ints
/// </summary>
public struct ChatVariableId : IComparable
{
    /// <summary>
    /// Equality and ordering use only Value.
    /// </summary>
    public readonly int Value;

    public ChatVariableId(int value)
    {
        Value = value;
    }

    public bool Equals(ChatVariableId other)
    {
        return Value == other.Value;
    }

    public int CompareTo(object obj)
    {
        // A value that is not a ChatVariableId becomes a null int?, which CompareTo treats as
        // smaller than any value.
        return Value.CompareTo((obj as ChatVariableId?)?.Value);
    }
}
