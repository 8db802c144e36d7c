using UnityEngine;

/// <summary>
/// Test configuration: the topics to ask about, the subject's type, and how many responses of each
/// kind make up the test.
/// </summary>
public class VKData : ScriptableObject
{
    public VKTopicData[] Topics;
    [HideInInspector] public VKCharacterType CharacterType;
    [Tooltip("The number of responses that correlate with the character's type.")]
    public int IsResponses;
    [Tooltip("The number of responses that do not correlate with the character's type")]
    public int IsNotResponses;
    [Tooltip("The number of responses that are neutral.")]
    public int NeutralResponses;
    public bool RandomCharacterType = true;

    /// <summary>
    /// Test length; for example 3 matching, 2 non-matching and 1 neutral response give 6 questions.
    /// </summary>
    public int TotalQuestions
    {
        get { return IsResponses + IsNotResponses + NeutralResponses; }
    }

    /// <summary>
    /// OnEnable runs when the asset loads, so with RandomCharacterType set the type is redrawn each
    /// load.
    /// </summary>
    void OnEnable()
    {
        if(RandomCharacterType)
        {
            RandomizeCharacterType();
        }
    }

    /// <summary>
    /// Randomly sets the CharacterType for a VKData instance.
    /// </summary>
    public void RandomizeCharacterType()
    {
        // Count the enum values
        int typeEnumCount = System.Enum.GetValues(typeof(VKCharacterType)).Length;
        // Pull back a random enum value as a index
        int randomType = Random.Range(0,typeEnumCount);
        // Assign the enum
        this.CharacterType = (VKCharacterType)randomType;
    }
}
