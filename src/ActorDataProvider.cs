/*
 * Wraps a fresh dictionary in a data binder for one actor and writes 1 under the id mapped from
 * "actor_" plus the name; GetData returns that same dictionary, so callers see every later write.
 */
using System.Collections.Generic;

public class ActorDataProvider : BaseDataBinder
{
    private readonly Dictionary<ChatVariableId, float> _backingDictionary;

    private ActorDataProvider(Dictionary<ChatVariableId, float> dict) : base(dict)
    {
        _backingDictionary = dict;
    }

    public string ActorName
    {
        set { Data[RuleEngine.VariableStringMapper[$"actor_{value}"]] = 1; }
    }

    public Dictionary<ChatVariableId, float> GetData()
    {
        return _backingDictionary;
    }

    public static ActorDataProvider Create(string actorName)
    {
        return new ActorDataProvider(new Dictionary<ChatVariableId, float>())
        {
            ActorName = actorName
        };
    }
}
