/*
 * Plays a sequence of EsperBuild prefabs as one continuous timeline. Awake makes a hidden copy of
 * each prefab. PlayLength sums the prefabs' lengths and caches the total. UpdateTime maps a global
 * time to the segment that contains it, shows that segment's copy, and forwards the time measured
 * from the segment's start. StartEsper must run before the first UpdateTime, because when that
 * time falls in segment 0 the index does not change and the current instance would otherwise be
 * unset.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

using Syritro;

public class EsperBuildCollection : EsperBuildContainer
{
    public EsperBuild[] EsperBuilds;
    /// <summary>
    /// Index into both EsperBuilds and _instantiatedBuilds, which share the same order.
    /// </summary>
    private int _currentBuildIndex;

    private EsperBuild _instance;
    private float _startTime;
    private EsperBuild[] _instantiatedBuilds;
    /// <summary>
    /// A negative value means not yet computed; once computed, the total is kept for the object's
    /// lifetime.
    /// </summary>
    float _playTime = -1f;

    private void Awake()
    {
        _instantiatedBuilds = new EsperBuild[EsperBuilds.Length];
        for (int i = 0; i < EsperBuilds.Length; i++)
        {
            _instantiatedBuilds[i] = Instantiate(EsperBuilds[i]);
            _instantiatedBuilds[i].name = EsperBuilds[i].name;
            _instantiatedBuilds[i].gameObject.SetActive(false);
        }
    }

    public override float PlayLength
    {
        get
        {
            if (_playTime < 0)
            {
                _playTime = 0f;
                for (int i = 0; i < EsperBuilds.Length; i++)
                {
                    _playTime += EsperBuilds[i].PlayLength;
                }
            }

            return _playTime;
        }
    }

    /// <summary>
    /// Hides the previous copy, shows the copy at the current index, and sets _startTime to the
    /// summed lengths of the earlier segments. Example: lengths 5, 3 and 4 at index 2 give a start
    /// of 8. Exceptions, such as an index past an empty array, are logged instead of thrown.
    /// </summary>
    private void UpdateCurrentEsper()
    {
        try
        {
            if (_instance)
            {
                _instance.gameObject.SetActive(false);
            }

            _instance = _instantiatedBuilds[_currentBuildIndex];
            
            _instance.gameObject.SetActive(true);

            _startTime = 0;
            for (int i = 0; i < _currentBuildIndex; i++)
            {
                _startTime += EsperBuilds[i].PlayLength;
            }
        }
        catch (Exception e)
        {
            Log.Exception(Tag.Esper, e);
        }
    }

    public override void StartEsper()
    {
        UpdateCurrentEsper();
    }

    public override void StopEsper()
    {
        if (_instance)
        {
            _instance.gameObject.SetActive(false);
        }
    }

    public override void UpdateTime(float time, float timeScale)
    {
        // A time at or past the total goes to the last segment, where EsperBuild.UpdateTime clamps
        // it to that build's end.
        int buildIndex = EsperBuilds.Length - 1;
        // Example: with lengths 5, 3 and 4, a time of 6 first falls below the running total at 8,
        // so the index is 1 and the segment receives 1.
        float totalTime = 0;
        for (int i = 0; i < EsperBuilds.Length; i++)
        {
            var build = EsperBuilds[i];
            totalTime += build.PlayLength;

            if (time < totalTime)
            {
                buildIndex = i;
                break;
            }
        }

        if (buildIndex != _currentBuildIndex)
        {
            _currentBuildIndex = buildIndex;
            UpdateCurrentEsper();
        }

        _instance.UpdateTime(time - _startTime, timeScale);
    }
}
