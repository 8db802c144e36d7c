/*
 * Holds Center, the point (0.5, 0.5) halfway along both unit axes.
 */
using UnityEngine;

public static class Controller
{
    public readonly static Vector2 Center = new Vector2(0.5f, 0.5f);
}
