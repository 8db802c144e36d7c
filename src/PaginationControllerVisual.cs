/// <summary>
/// A separate type with no members of its own; PaginationTool instantiates it and calls the touch
/// and tooltip methods it inherits.
/// </summary>
public class PaginationControllerVisual : QuadButtonControllerVisual
{
}
