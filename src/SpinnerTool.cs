/*
 * An empty HiddenTool subclass, distinct only by its type.
 */
using UnityEngine;

public class SpinnerTool : HiddenTool
{
}
