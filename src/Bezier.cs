/*
 * Evaluates quadratic and cubic Bezier curves and their first derivatives from control points and
 * a parameter t, using Bernstein polynomial weights; the point evaluations and the cubic
 * derivative clamp t to [0, 1].
 */
using UnityEngine;

/// <summary>
/// manages calculation utility functions for bezier curves
/// </summary>

public static class Bezier
{

	public static Vector3 GetPoint (Vector3 p0, Vector3 p1, Vector3 p2, float t)
	{
		t = Mathf.Clamp01 (t);
		float oneMinusT = 1.0f - t;
		return oneMinusT * oneMinusT * p0 + 2.0f * oneMinusT * t * p1 + t * t * p2;
	}

	public static Vector3 GetFirstDerivative (Vector3 p0, Vector3 p1, Vector3 p2, float t)
	{
		return 2.0f * (1.0f - t) * (p1 - p0) + 2.0f * t * (p2 - p1);
	}

	public static Vector3 GetPoint (Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		t = Mathf.Clamp01 (t);
		float oneMinusT = 1.0f - t;
		// At t = 0.5 the four weights are 0.125, 0.375, 0.375 and 0.125, so the result is a
		// weighted average of the control points.
		return oneMinusT * oneMinusT * oneMinusT * p0 +
			3.0f * oneMinusT * oneMinusT * t * p1 +
			3.0f * oneMinusT * t * t * p2 +
			t * t * t * p3;
	}

	public static Vector3 GetFirstDerivative (Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		t = Mathf.Clamp01 (t);
		float oneMinusT = 1.0f - t;
		return
			3.0f * oneMinusT * oneMinusT * (p1 - p0) +
			6.0f * oneMinusT * t * (p2 - p1) +
			3.0f * t * t * (p3 - p2);
	}
}
