/*
 * Holds inspector-set data for one position: a facing flag, a peek flag, and arrays of spline
 * paths and target positions for moving, attacking and escaping. It only exposes this data through
 * read-only properties and moves nothing itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class AttackPosition : MonoBehaviour
{
    public enum AttackDirectionType { None, Right, Left, Both};
    [SerializeField] private bool _attackDirectionRight;
    [SerializeField] private bool _canPeek;
    [SerializeField] private BezierSpline[] _paths;
    [SerializeField] private AttackPosition[] _destinations;
    [SerializeField] private BezierSpline[] _attackPaths;
    [SerializeField] private AttackPosition[] _attackDestinations;
    [SerializeField] private BezierSpline _escapePath;
    [SerializeField] private AttackPosition _escapeDestination;

    /// <summary>
    /// Each list property builds a fresh copy of its array on every read, so callers can change the
    /// list without touching the serialized data, at the cost of one allocation per access.
    /// </summary>
    public List<BezierSpline> Paths { get { return new List<BezierSpline>(_paths); } }
    public List<AttackPosition> Destinations { get { return new List<AttackPosition>(_destinations); } }
    public List<BezierSpline> AttackPaths { get { return new List<BezierSpline>(_attackPaths); } }
    public List<AttackPosition> AttackDestinations { get { return new List<AttackPosition>(_attackDestinations); } }
    public bool AttackDirectionRight { get { return _attackDirectionRight; } }
    public bool CanPeek { get { return _canPeek; } }
    public BezierSpline EscapePath { get { return _escapePath; } }
    public AttackPosition EscapeDestination { get { return _escapeDestination; } }
}
