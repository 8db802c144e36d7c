/// <summary>
/// A store of chat rule variables that a DataKeyFamily writes its keys into.
/// </summary>
public interface IChatDataBinder
{
    void SetValue(ChatVariableId key, float val);
}
