/// <summary>
/// Keeps at most one key of a family set on a binder: Set zeroes the previous key before writing,
/// Clear zeroes and forgets it.
/// </summary>
public class DataKeyFamily
{
    private ChatVariableId? _currentKey;

    private readonly IChatDataBinder _dataBinder;

    public DataKeyFamily(IChatDataBinder dataBinder)
    {
        _dataBinder = dataBinder;
    }

    public void Set(ChatVariableId key, float val)
    {
        Clear();
        _dataBinder.SetValue(key, val);
        _currentKey = key;
    }

    public void Clear()
    {
        if (_currentKey != null)
        {
            _dataBinder.SetValue(_currentKey.Value, 0);
        }
        _currentKey = null;
    }
}
