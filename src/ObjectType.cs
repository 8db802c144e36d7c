/// <summary>
/// What a GrabbableObject does when the touchpad is clicked while it is held.
/// </summary>
public enum ObjectType
{
    Pickup,
    Interactable
}
