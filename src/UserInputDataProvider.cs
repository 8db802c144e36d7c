/// <summary>
/// Array-backed binder with one single-key family for user input.
/// </summary>
public class UserInputDataProvider : BaseDataBinder
{
    public readonly DataKeyFamily UserInput;

    public UserInputDataProvider(float[] array) : base(array)
    {
        UserInput = new DataKeyFamily(this);
    }
}
