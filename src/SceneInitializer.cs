/// <summary>
/// A root object of a scene that prepares the scene itself, the player's fade included.
/// </summary>
public interface SceneInitializer
{
    bool SceneInitialized { get; }
}
