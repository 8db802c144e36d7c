/// <summary>
/// String names for tags or categories, each equal to its field name. The fields are plain statics,
/// neither const nor readonly, so other code can reassign them.
/// </summary>
public static class Tag
{
    public static string Default = "Default";
    public static string App = "App";
    public static string Controller = "Controller";
    public static string Build = "Build";
    public static string Esper = "Esper";
    public static string Audio = "Audio";
    public static string Conversation = "Conversation";
    public static string Player = "Player";
    public static string Cinematic = "Cinematic";
    public static string VK = "VK";
    public static string Character = "Character";
    public static string Batcher = "Batcher";
    public static string EditorSettings = "EditorSettings";
}
