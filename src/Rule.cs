/*
 * A rule holds an id, a tag, condition strings and typed actions; the non-generic base serves as
 * the generic constraint.
 */
using System;
using System.Collections.Generic;

public class Rule { }

[Serializable]
public class Rule<TAction> : Rule where TAction : RuleAction
{
    public string Id;
    public string Tag;
    public string[] Conditions;
    public List<TAction> Actions;
}
