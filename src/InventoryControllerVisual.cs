/// <summary>
/// Subclasses PaginationControllerVisual without adding or overriding any members.
/// </summary>
public class InventoryControllerVisual : PaginationControllerVisual {
}
