/// <summary>
/// A PlayerTool subclass with no members of its own, selected and removed by SetStartMenuTool.
/// </summary>
public class StartMenuTool : PlayerTool
{
}
