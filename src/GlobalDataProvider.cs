/// <summary>
/// Array-backed binder with two single-key families, Concept and PreviousLine, sharing its store.
/// </summary>
public class GlobalDataProvider : BaseDataBinder
{
    public readonly DataKeyFamily Concept;
    public readonly DataKeyFamily PreviousLine;

    public GlobalDataProvider(float[] array) : base(array)
    {
        Concept = new DataKeyFamily(this);
        PreviousLine = new DataKeyFamily(this);
    }
}
