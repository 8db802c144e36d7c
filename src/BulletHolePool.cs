/*
 * Keeps a fixed set of decal instances and reuses them in round-robin order, restarting the fade
 * on whichever instance comes next.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BulletHolePool : MonoBehaviour
{
    [SerializeField] private BulletHole _bulletHolePrefab;
    [SerializeField] private int _poolSize = 1;
    [SerializeField] private float _healDuration = 1f;
    private readonly List<BulletHole> _holeInstances = new List<BulletHole>();
    private int _nextPoolItem;

    /// <summary>
    /// Creates one instance per frame, spreading the cost over several frames.
    /// </summary>
    private IEnumerator Start()
    {
        for (int i = 0; i < _poolSize; i++)
        {
            _holeInstances.Add(Instantiate(_bulletHolePrefab, transform));
            yield return null;
        }
    }

    public void Show(Vector3 pos, Vector3 normal)
    {
        BulletHole hole = _holeInstances[_nextPoolItem++];
        // Wraps the index: with a pool size of 3, items 0, 1 and 2 are used and then 0 again,
        // reusing the oldest hole.
        if (_nextPoolItem >= _poolSize)
        {
            _nextPoolItem = 0;
        }
        // Stops any fade still running on the reused hole so two fades never change its opacity at
        // once.
        hole.StopAllCoroutines();
        hole.StartCoroutine(hole.ShowRoutune(pos, normal, _healDuration));
    }
}
