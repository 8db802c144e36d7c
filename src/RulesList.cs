/*
 * Holds rules and user choices by id. Combine appends another list's rules after its own and adds
 * that list's choices.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class RulesList<TRule, TUserChoice> where TRule : Rule where TUserChoice : UserChoice
{
    public List<TRule> Rules = new List<TRule>();
    public UserKeywords<TUserChoice> UserChoicesById = new UserKeywords<TUserChoice>();

    public void Combine(RulesList<TRule, TUserChoice> other)
    {
        Rules.AddRange(other.Rules);
        foreach (var kvp in other.UserChoicesById)
        {
            UserChoicesById.Add(kvp.Key, kvp.Value);
        }
    }
}
