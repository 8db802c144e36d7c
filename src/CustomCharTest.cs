using UnityEngine;

/// <summary>
/// The custom-character bench that shares its object with CharacterTest, which switches it off
/// when it starts.
/// </summary>
public class CustomCharTest : MonoBehaviour
{
}
