using UnityEngine;

/// <summary>
/// Keeps a character talking for the profiling bench: while enabled, each time its line has ended
/// it plays another of its facial conversation lines, picked at random.
/// </summary>
public class SayRandomStuff : MonoBehaviour
{
    private CharController _character;
    private CharacterFaceFx _faceFx;
    private bool _talking;

    void Awake()
    {
        _character = GetComponent<CharController>();
        _faceFx = GetComponent<CharacterFaceFx>();
    }

    void Update()
    {
        if (_talking || _faceFx.Conversations.Length == 0)
        {
            return;
        }

        _talking = true;
        // Line clips are named Default_<line>, as CharController.PlayConversationLine looks them up.
        var clip = _faceFx.Conversations[Random.Range(0, _faceFx.Conversations.Length)];
        _character.PlayConversationLine(clip.name.Substring("Default_".Length), aborted => _talking = false);
    }
}
