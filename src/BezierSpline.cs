/*
 * Stores a chain of cubic Bezier segments as one flat point array, where every third point is a
 * knot shared by neighbouring segments and the points between are tangent handles, plus one mode
 * entry per knot. Most editing methods move or insert points and then run EnforceMode, which
 * re-places the opposite handle around a knot and then recomputes the cached length and the
 * low-resolution samples. Queries turn a global t in [0, 1] into a segment index and a local t,
 * then evaluate through Bezier and the component's transform.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Bezier curve based spline creation and playback
/// </summary>

public class BezierSpline : MonoBehaviour
{

	/// <summary>
	/// Length is 3n + 1 for n segments; indices divisible by 3 are knots and the others are
	/// handles.
	/// </summary>
	[SerializeField]
	private Vector3[] points;

	/// <summary>
	/// Indexed by (pointIndex + 1) / 3, so a knot and its two handles share one entry; for example,
	/// points 2, 3 and 4 all map to mode 1.
	/// </summary>
	[SerializeField]
	private BezierControlPointMode[] modes;

	/// <summary>
	/// When set, the last knot mirrors the first and their modes are kept equal.
	/// </summary>
	[SerializeField]
	private bool loop;

	/// <summary>
	/// Arc length in local space, refreshed by UpdateCurveLength.
	/// </summary>
	[SerializeField, HideInInspector] 
	private float _length;

	/// <summary>
	/// World-space positions and unit directions sampled roughly 0.8 units apart; they are not
	/// refreshed while the length exceeds 200.
	/// </summary>
	[SerializeField] private Vector3[] _loResPos = new Vector3[0];
	[SerializeField] private Vector3[] _loResDir = new Vector3[0];

	public float Length
	{
		get
		{
			return _length;
		}
	}

	public bool Loop {
		get {
			return loop;
		}
		// Turning looping on copies the first mode to the last, then re-sets point 0 so that
		// SetControlPoint's loop branch snaps the last knot onto it.
		set {
			loop = value;
			if (value == true) {
				modes [modes.Length - 1] = modes [0];
				SetControlPoint (0, points [0]);
			}
		}
	}

	public int ControlPointCount 
	{
		get 
		{
			return points.Length;
		}
	}
	
	/// <summary>
	/// Maps a point index to a knot number. With 7 points, index 4 gives (4 + 1) / 3 = 1, and index
	/// 5 is past Length - 3, so it gives 7 / 3 = 2.
	/// </summary>
	public int GetEvenFromPoint( int index )
	{
		int outIndex = 0;

		if ( index < 2 )
		{
			outIndex = 0;
		}
		else if ( index > points.Length - 3 )
		{
			outIndex = points.Length / 3;	
		}
		else
		{
			outIndex = ( index + 1 ) / 3;
		}
		
		return outIndex;
	}
	
	public Vector3 GetControlPoint (int index)
	{
		return points[index];
	}

	/// <summary>
	/// Order matters: SampleLoResCurve reads _length to decide whether to resample.
	/// </summary>
	private void UpdateCurveLength()
	{
		_length = SampleLength();
		SampleLoResCurve();
	}
	
	/// <summary>
	/// Moving a knot drags its handles by the same delta, so the curve keeps its shape around the
	/// knot. In a loop, the first and last knots are one point, so moving either one moves both,
	/// along with the handles at 1 and Length - 2.
	/// </summary>
	public void SetControlPoint (int index, Vector3 point) 
	{
		if (index % 3 == 0) {
			Vector3 delta = point - points[index];

			if (loop) {
				if (index == 0) {
					points[1] += delta;
					points[points.Length - 2] += delta;
					points[points.Length - 1] = point;
				} else if (index == points.Length - 1) {
					points[0] = point;
					points[1] += delta;
					points[index - 1] += delta;
				} else {
					points [index - 1] += delta;
					points [index + 1] += delta;
				}
			} else {
				if (index > 0) {
					points [index - 1] += delta;
				}
				if (index + 1 < points.Length) {
					points [index + 1] += delta;
				}
			}
		}
		
		// EnforceMode then fixes the opposite handle and refreshes the length and the samples.
		points [index] = point;
		EnforceMode (index);
	}

	/// <summary>
	/// Writes one point after a bounds check only: there is no handle dragging, no mode enforcement
	/// and no refresh of the length or the samples.
	/// </summary>
	public void SetControlPointSirect(int index, Vector3 point)
	{
		if ( index < 0 || index >= points.Length )
		{
			return;
		}
		
		points[index] = point;
	}

	public BezierControlPointMode GetControlPointMode (int index) {
		return modes[(index + 1) / 3];
	}
	
	/// <summary>
	/// In a loop, the first and last mode entries describe the same knot, so writing one also
	/// writes the other.
	/// </summary>
	public void SetControlPointMode (int index, BezierControlPointMode mode) {
		int modeIndex = (index + 1) / 3;

		modes[modeIndex] = mode;
		if (loop) {
			if (modeIndex == 0) {
				modes[modes.Length - 1] = mode;
			}
			else if (modeIndex == modes.Length - 1) {
				modes[0] = mode;
			}
		}

		EnforceMode(index);
	}

	/// <summary>
	/// The handle on the edited side stays fixed and the other, enforced handle is moved to match
	/// it. Aligned keeps the enforced handle's own distance; any other non-Free mode places it at
	/// an exact reflection of the fixed handle.
	/// </summary>
	private void EnforceMode( int index )
	{
		int modeIndex = (index + 1) / 3;
		BezierControlPointMode mode = modes[modeIndex];
		
		// Free knots, and the end knots of an open spline, have no opposite handle to constrain,
		// so only the length refresh runs.
		if (mode == BezierControlPointMode.Free || !loop && (modeIndex == 0 || modeIndex == modes.Length - 1) ) 
		{
			UpdateCurveLength();
			return;
		}

		int middleIndex = modeIndex * 3;
		int fixedIndex, enforcedIndex;
		// For example, index 7 gives modeIndex 2 and middle 6; because 7 > 6, point 7 is fixed and
		// point 5 is enforced.
		if ( index <= middleIndex ) 
		{
			fixedIndex = middleIndex - 1;
			
			// Wrapping to Length - 2 or to 1 only happens in a loop at the seam knot, where the
			// neighbour across the seam is used.
			if (fixedIndex < 0) 
			{
				fixedIndex = points.Length - 2;
			}
			
			enforcedIndex = middleIndex + 1;
			
			if (enforcedIndex >= points.Length) 
			{
				enforcedIndex = 1;
			}
		}
		else 
		{
			fixedIndex = middleIndex + 1;
			
			if (fixedIndex >= points.Length) 
			{
				fixedIndex = 1;
			}
			
			enforcedIndex = middleIndex - 1;
			
			if (enforcedIndex < 0) 
			{
				enforcedIndex = points.Length - 2;
			}
		}

		Vector3 middle = points[middleIndex];
		Vector3 enforcedTangent = middle - points[fixedIndex];

		if (mode == BezierControlPointMode.Aligned) 
		{
			enforcedTangent = enforcedTangent.normalized * Vector3.Distance(middle, points[enforcedIndex]);
		}
		
		points[enforcedIndex] = middle + enforcedTangent;

		UpdateCurveLength();
	}

	/// <summary>
	/// 7 points give (7 - 1) / 3 = 2 segments.
	/// </summary>
	public int CurveCount 
	{
		get { return (points.Length - 1) / 3; }
	}

	/// <summary>
	/// With 2 segments, t = 0.7 scales to 1.4: segment 1 (points 3 to 6) is used at local t 0.4.
	/// Any t &gt;= 1 uses the last segment at local t 1 rather than indexing past the array.
	/// </summary>
	public Vector3 GetPoint (float t) {
		int i;
		if (t >= 1f) 
		{
			t = 1f;
			i = points.Length - 4;
		}
		else 
		{
			t = Mathf.Clamp01 (t) * CurveCount;
			i = (int)t;
			t -= i;
			i *= 3;
		}

		return transform.TransformPoint (Bezier.GetPoint( points[i],
				                                          points[i + 1],
				                                          points[i + 2],
				                                          points[i + 3], t ) );
	}

	/// <summary>
	/// Same segment mapping as GetPoint, but returned instead of evaluated.
	/// </summary>
	private void GetRelProgress( float progress, out int index, out float relProg )
	{
		index = 0;
		relProg = 0f;
		
		if (progress >= 1f) 
		{
			relProg = 1f;
			index = points.Length - 4;
		}
		else 
		{
			relProg = Mathf.Clamp01 (progress) * CurveCount;
			index = (int)relProg;
			relProg -= index;
			index *= 3;
		}
	}

	/// <summary>
	/// Each step aims to move about rate world units: dividing by the speed turns distance into
	/// local t, and dividing by the segment count turns that into global progress. For example,
	/// speed 4 on a 2-segment spline advances 0.8 / 4 / 2 = 0.1.
	/// </summary>
	private void SampleLoResCurve()
	{
		List<Vector3> positions = new List<Vector3>();
		List<Vector3> directions = new List<Vector3>();

		float rate = 0.8f; 
		float prog = 0f;
		int splineCount = CurveCount;

		// Do not cache high resolution spline sample
		if ( _length > 200f )
		{
			// The previous arrays stay in place; they are not cleared.
			return;
		}

		while ( prog <= 1f )
		{
			positions.Add( GetPoint( prog ) );

			Vector3 vel = GetVelocity( prog );
			directions.Add( vel.normalized );

			float jump = rate / vel.magnitude;
			prog += jump / splineCount;
		}

		_loResPos = positions.ToArray();
		_loResDir = directions.ToArray();
	}

	/// <summary>
	/// Hands out the cached arrays themselves. Returns false when nothing was sampled, and leaves
	/// pos and dir as they were passed in.
	/// </summary>
	public bool GetLoResCurveSample( ref Vector3[] pos, ref Vector3[] dir )
	{
		if ( _loResPos.Length != 0 && _loResDir.Length != 0 )
		{
			pos = _loResPos;
			dir = _loResDir;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Sums the chord lengths between about 100 samples taken at progress steps of 0.01, on the raw
	/// points, so the transform's scale is ignored.
	/// </summary>
	private float SampleLength()
	{
		float dist = 0f;
		Vector3 lastPos = Vector3.zero;
		bool first = true;

		float sampleStep = 0.01f;
		float prog = 0f;
		
		while ( prog <= 1 )
		{

			int i; 
			float relProg;
			GetRelProgress( prog, out i, out relProg );

			Vector3 curPos = Bezier.GetPoint( points[i], points[i + 1], points[i + 2], points[i + 3], relProg );

			if ( first == false )
			{
				dist += ( lastPos - curPos  ).magnitude;
			}
			prog += sampleStep;
			lastPos = curPos;
			first = false;
		}

		return dist;
	}

	/// <summary>
	/// The derivative is transformed as a point and then the transform's position is subtracted,
	/// which keeps rotation and scale but drops translation; the result is with respect to one
	/// segment's local t.
	/// </summary>
	public Vector3 GetVelocity (float t) 
	{
		int i;
		
		if (t >= 1f) {
			t = 1f;
			i = points.Length - 4;
		}
		else 
		{
			t = Mathf.Clamp01( t ) * CurveCount;
			i = (int) t;
			t -= i;
			i *= 3;
		}
		
		return transform.TransformPoint( Bezier.GetFirstDerivative( points[i],
		                                                            points[i + 1],
		                                                            points[i + 2],
		                                                            points[i + 3], t ) ) - transform.position;
	}
	
	public Vector3 GetDirection (float t) 
	{
		return GetVelocity (t).normalized;
	}

	public void RemoveCurve( int index )
	{
		//first curve can't go
		if ( points.Length <= 4 ||
		     index <= 1 )
		{
			return;
		}

		//compute how much to pull to either side
		//start with 1, and add 1 for any side that has tail on it
		int curveStartPull = index;
		// Since index > 1, exactly three points are removed: starting at index - 1, or at index -
		// 2 when index is the last point. With 7 points, index 3 removes 2, 3 and 4, and index 6
		// removes 4, 5 and 6.
		int curvePull = 1;

		if ( index > 0 )
		{
			curveStartPull--;
			curvePull++;
		}

		if ( index < points.Length - 1 )
		{
			curvePull++;
		}
		//last curve, pull an extra cp from before it since we can't rotate tail
		else
		{
			curveStartPull--;
			curvePull++;
		}

		Vector3[] newPoints = new Vector3[ points.Length - curvePull ];

		//direct copy all the points from before the move
		System.Array.Copy( points, newPoints, curveStartPull );

		int pointsAfterMoveCount = points.Length - ( curveStartPull + curvePull );
		System.Array.Copy( points, curveStartPull + curvePull, newPoints, curveStartPull, pointsAfterMoveCount );

		points = newPoints;

		//change the INDEX of the mode if the body curve was one less
		//don't change the mode of the element being deleted
		modes[ points.Length / 3 ] = BezierControlPointMode.Free;
		// The mode at the new last knot is set to Free and the array is trimmed to one entry per
		// knot; for example, 4 points keep modes 0 and 1.
		Array.Resize( ref modes, points.Length / 3 + 1 );

		//fixup any flows after the edits
		EnforceMode( points.Length - 1 );
	}

	/// <remarks>Note: Inserts tail knot at the end </remarks>
	public void AddCurve( int startindex )
	{
		// With 7 points and startindex 2, GetEvenFromPoint gives 1, so endIndex is 4 and the new
		// segment splits the segment from knot 3 to knot 6.
		int endIndex = startindex == -1 ? points.Length - 1 : GetEvenFromPoint( startindex ) * 3 + 1;
		endIndex = System.Math.Min( endIndex, points.Length - 1 );

		Vector3 newCurveFirst;
		Vector3 newCurveSecond;
		Vector3 newCurveThird;

		//regular case, walk the curve and grab new points
		if ( endIndex < points.Length - 1) 
		{
			newCurveFirst = Bezier.GetPoint( points[endIndex - 1], 
			                                 points[endIndex], 
			                                 points[endIndex + 1], 
			                                 points[endIndex + 2], 
			                                 0.4f );
			
			newCurveSecond = Bezier.GetPoint( points[endIndex - 1], 
			                                  points[endIndex], 
			                                  points[endIndex + 1], 
			                                  points[endIndex + 2], 
			                                  0.5f );
			
			newCurveThird = Bezier.GetPoint( points[endIndex - 1], 
			                                 points[endIndex], 
			                                 points[endIndex + 1], 
			                                 points[endIndex + 2], 
			                                 0.6f );
		}
		else 
		{
			// Appending at the end extends straight along local z, in steps of 0.5 from the last
			// knot.
			float scalingFactor = 0.5f;
			
			newCurveFirst = points[endIndex] + new Vector3( 0f, 0f, 1f * scalingFactor );
			newCurveSecond = points[endIndex] + new Vector3( 0f, 0f, 2f * scalingFactor );
			newCurveThird = points[endIndex] + new Vector3( 0f, 0f, 3f * scalingFactor ); 
		}

		Array.Resize (ref points, points.Length + 3);

		// Shifts every point after endIndex up by three, working from the top down so nothing is
		// overwritten before it is copied.
		for ( int i = points.Length - 1; i > endIndex + 3; i-- )
		{
			points[i] = points[i - 3];
		}

		points [endIndex + 1] = newCurveFirst;
		points [endIndex + 2] = newCurveSecond;
		points [endIndex + 3] = newCurveThird;

		Array.Resize (ref modes, modes.Length + 1);
		
		for (int i = modes.Length - 1; i > GetEvenFromPoint(endIndex) + 1; i--) 
		{
			modes[i] = modes[i - 1];
		}

		modes[ modes.Length - 1 ] = modes[ modes.Length - 2 ];
		
		EnforceMode (points.Length - 4);

		// In a loop, the appended points break the seam, so the last point and the last mode are
		// tied back to point 0 and mode 0.
		if (loop) 
		{
			points [points.Length - 1] = points [0];
			modes [modes.Length - 1] = modes [0];
			EnforceMode (0);
		}
	}

	/// <summary>
	/// Unity calls Reset when the component is added or reset in the Inspector; this builds one
	/// straight segment along z with both knots Free.
	/// </summary>
	public void Reset () 
	{	
		points = new Vector3[] {
			new Vector3(0f, 0f, 0f),
			new Vector3(0f, 0f, 1f),
			new Vector3(0f, 0f, 2f),
			new Vector3(0f, 0f, 3f)
		};

		modes = new BezierControlPointMode[] {
			BezierControlPointMode.Free,
			BezierControlPointMode.Free
		};

		UpdateCurveLength();
	}
}
