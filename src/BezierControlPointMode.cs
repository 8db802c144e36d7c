/// <summary>
/// How a spline keeps the two handles around a control point while one of them moves.
/// </summary>
public enum BezierControlPointMode
{
    Free,
    Aligned,
    Mirrored
}
